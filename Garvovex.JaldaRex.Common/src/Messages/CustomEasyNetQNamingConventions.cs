/*
 * Replaces EasyNetQ's queue and exchange naming with names taken from a QueueAttribute on the
 * message type, falling back to the serialized type name when none is given. Message<T> wrappers
 * are unwrapped first, so the attribute declared on T applies to wrapped messages as well.
 */
using System;
using System.Linq;
using EasyNetQ;

namespace Garvovex.JaldaRex.Common.Messages
{
    public class CustomEasyNetQNamingConventions : Conventions
    {
        public CustomEasyNetQNamingConventions(ITypeNameSerializer typeNameSerializer)
            : base(typeNameSerializer)
        {
            QueueNamingConvention = (messageType, subscriptionId) =>
            {
                // This hack allows us to use message queue attributes defined on the underlying type Message<T>
                if (messageType.IsGenericType && messageType.GetGenericTypeDefinition() == typeof(Message<>))
                {
                    // Recursion goes through the property, which by then holds this lambda.
                    // Example: Message<EngineStatusOutputMessage> resolves to
                    // "EngineStatus_Queue".
                    return QueueNamingConvention(messageType.GetGenericArguments()[0], subscriptionId);
                }

                var queueAttribute = GetQueueAttribute(messageType);
                if (string.IsNullOrEmpty(queueAttribute.QueueName))
                {
                    var typeName = typeNameSerializer.Serialize(messageType);
                    // The subscription id is appended even when empty, which leaves a trailing
                    // underscore.
                    return $"{typeName}_{subscriptionId}";
                }

                if (!string.IsNullOrEmpty(subscriptionId))
                {
                    // Example: "EngineStatus_Queue" with subscription "a" gives
                    // "EngineStatus_Queue_a".
                    return $"{queueAttribute.QueueName}_{subscriptionId}";
                }

                return queueAttribute.QueueName;
            };

            ExchangeNamingConvention = messageType =>
            {
                // This hack allows us to use message queue attributes defined on the underlying type Message<T>
                if (messageType.IsGenericType && messageType.GetGenericTypeDefinition() == typeof(Message<>))
                {
                    return ExchangeNamingConvention(messageType.GetGenericArguments()[0]);
                }

                var queueAttribute = GetQueueAttribute(messageType);
                if (!string.IsNullOrEmpty(queueAttribute.ExchangeName))
                {
                    return queueAttribute.ExchangeName;
                }

                //return default easynetq exchange name convention
                return typeNameSerializer.Serialize(messageType);
            };
        }

        private QueueAttribute GetQueueAttribute(Type messageType)
        {
            // A type without the attribute gets an empty-named one, so both conventions fall
            // through to their type-name defaults without null checks.
            return messageType.GetAttributes<QueueAttribute>().FirstOrDefault()
                ?? new QueueAttribute(string.Empty);
        }
    }
}
