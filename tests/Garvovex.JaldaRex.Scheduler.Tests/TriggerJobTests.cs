using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Linq;
using Castle.DynamicProxy;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Task;
using Garvovex.JaldaRex.Repo;
using Garvovex.JaldaRex.Repo.Service;
using Newtonsoft.Json;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;
using Xunit;

namespace Garvovex.JaldaRex.Scheduler.Tests
{
    /// <summary>
    /// Quartz firing the scheduler's jobs: a task trigger enqueues its task and is re-armed, an
    /// execution timeout reaches the scheduler core.
    /// </summary>
    public sealed class TriggerJobTests : IDisposable
    {
        private const string CacheTask = "Garvovex.JaldaRex.Task.GenerateConnectionCacheEngineTask";
        /// <summary>
        /// Quartz runs the jobs on its own worker threads. The blocking collection lets the test
        /// thread wait for each call in the order it was made. Each entry is the method name
        /// followed by the call's arguments.
        /// </summary>
        private readonly BlockingCollection<object[]> _calls = new BlockingCollection<object[]>();
        private readonly IScheduler _quartz;
        private bool _licenceRefuses;

        /// <summary>Records each call made on a service; EnqueueTask may be refused by the licence.</summary>
        private class Recorder : IInterceptor
        {
            private readonly TriggerJobTests _test;
            public Recorder(TriggerJobTests test) { _test = test; }

            public void Intercept(IInvocation invocation)
            {
                // The call is recorded before the licence refusal is thrown, so a refused
                // EnqueueTask still shows up as the first call.
                _test._calls.Add(new object[] { invocation.Method.Name }.Concat(invocation.Arguments).ToArray());
                if (invocation.Method.Name == "EnqueueTask" && _test._licenceRefuses)
                    throw new LicenseServiceException("Cannot run task due to license violations", ServiceExceptionCode.WrongLef);
            }
        }

        /// <summary>
        /// Quartz would otherwise create jobs through their parameterless constructors. This
        /// factory hands them the recording proxies instead. ReturnJob has nothing to release.
        /// </summary>
        private class Jobs : IJobFactory
        {
            private readonly Func<Type, IJob> _create;
            public Jobs(Func<Type, IJob> create) { _create = create; }
            /// <summary>
            /// Any job type other than EnqueueTaskQuartzJob gets an OnExecutionTimeoutJob.
            /// </summary>
            public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler) => _create(bundle.JobDetail.JobType);
            public void ReturnJob(IJob job) { }
        }

        public TriggerJobTests()
        {
            var proxies = new ProxyGenerator();
            var executions = proxies.CreateInterfaceProxyWithoutTarget<ITaskExecutionService>(new Recorder(this));
            var triggers = proxies.CreateInterfaceProxyWithoutTarget<IQuartzTriggerService>(new Recorder(this));
            var core = proxies.CreateInterfaceProxyWithoutTarget<ISchedulerCore>(new Recorder(this));
            // Each test instance gets its own scheduler name. StdSchedulerFactory hands back an
            // already-registered scheduler with the same name, so a shared name would let one
            // test's Shutdown stop another test's jobs.
            _quartz = new StdSchedulerFactory(new NameValueCollection { { "quartz.scheduler.instanceName", "test" + Guid.NewGuid().ToString("N") } })
                .GetScheduler().GetAwaiter().GetResult();
            _quartz.JobFactory = new Jobs(type => type == typeof(EnqueueTaskQuartzJob)
                ? (IJob)new EnqueueTaskQuartzJob(executions, triggers)
                : new OnExecutionTimeoutJob(core));
            _quartz.Start().GetAwaiter().GetResult();
        }

        /// <summary>The task's job and one of its triggers, as QuartzTriggerService builds them.</summary>
        private Guid Fire(TaskIdConfig config, string taskType)
        {
            var triggerId = Guid.NewGuid();
            var job = JobBuilder.Create<EnqueueTaskQuartzJob>()
                .WithIdentity(config.TaskId.ToString())
                .UsingJobData("TaskId", config.TaskId.ToString())
                .UsingJobData("TaskConfig", JsonConvert.SerializeObject(config))
                .UsingJobData("TaskDbName", taskType)
                .Build();
            // Starting 200 ms ahead lets ScheduleJob return before the trigger fires. The trigger
            // fires once, and its id is what EnqueueTask and PingTrigger must both carry.
            var trigger = TriggerBuilder.Create().WithIdentity(triggerId.ToString()).StartAt(DateTime.Now.AddMilliseconds(200)).ForJob(job).Build();
            _quartz.ScheduleJob(job, trigger).GetAwaiter().GetResult();
            return triggerId;
        }

        private object[] Take()
        {
            // Each Take removes the oldest recorded call. It fails after 10 seconds with no call.
            Assert.True(_calls.TryTake(out var call, 10000), "the job did not run");
            return call;
        }

        [Fact]
        public void A_firing_cache_trigger_enqueues_its_task_first_in_line_and_is_rearmed()
        {
            var config = new GenerateConnectionCacheTaskConfig { TaskId = Guid.NewGuid(), ConnectionId = Guid.NewGuid() };

            var triggerId = Fire(config, CacheTask);
            var enqueue = Take();
            var ping = Take();

            Assert.Equal("EnqueueTask", enqueue[0]);
            var enqueued = Assert.IsType<GenerateConnectionCacheTaskConfig>(enqueue[1]);
            // EnqueueTask's arguments come in this order: config, scheduling options, trigger id.
            // A cache task is enqueued with priority 1000.
            Assert.Equal(new object[] { config.TaskId, config.ConnectionId, 1000, triggerId },
                new object[] { enqueued.TaskId, enqueued.ConnectionId, ((SchedulingOptions)enqueue[2]).Priority, enqueue[3] });
            // PingTrigger still follows here after a licence refusal, as the second test checks.
            Assert.Equal(new object[] { "PingTrigger", config.TaskId, triggerId }, ping);
        }

        [Fact]
        public void A_trigger_refused_by_the_licence_is_still_rearmed_and_other_tasks_come_after_cache_reloads()
        {
            // This is set before Fire, so the refusal is already in force when the worker thread
            // runs the job.
            _licenceRefuses = true;
            var config = new TaskIdConfig { TaskId = Guid.NewGuid() };

            var triggerId = Fire(config, "Garvovex.JaldaRex.Task.PublishReportsEngineTask");
            var enqueue = Take();
            var ping = Take();

            // Other task types get 500, below the cache task's 1000.
            Assert.Equal(500, ((SchedulingOptions)enqueue[2]).Priority);
            Assert.IsType<TaskIdConfig>(enqueue[1]);
            Assert.Equal(new object[] { "PingTrigger", config.TaskId, triggerId }, ping);
        }

        [Fact]
        public void An_execution_timeout_reaches_the_scheduler_core()
        {
            var executionId = Guid.NewGuid();
            var job = JobBuilder.Create<OnExecutionTimeoutJob>()
                .WithIdentity(executionId.ToString(), "timeout_job")
                .UsingJobData("executionId", executionId.ToString())
                .Build();
            // The job and the trigger share the execution id and the "timeout_job" group.
            // ScheduleJob ties the trigger to the job, so ForJob is not needed.
            _quartz.ScheduleJob(job, TriggerBuilder.Create().WithIdentity(executionId.ToString(), "timeout_job").StartAt(DateTime.Now.AddMilliseconds(100)).Build())
                .GetAwaiter().GetResult();

            Assert.Equal(new object[] { "OnExecutionTimeout", executionId }, Take());
        }

        /// <summary>
        /// Shutdown(false) does not wait for jobs that are still running.
        /// </summary>
        public void Dispose() => _quartz.Shutdown(false).GetAwaiter().GetResult();
    }
}
