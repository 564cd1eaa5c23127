/*
 * Checks two internals of Polymorph through reflection and attributes: the builder that lays out
 * out and ref values for a call's return message, and the attribute scan that reports which
 * members are marked for polymorphing.
 */
using System;
using System.Reflection;
using Xunit;

namespace Garvovex.System.Tests
{
    public class PolymorphTests
    {
        /// <summary>
        /// One by-value, one ref and one out parameter give the builder each kind of parameter
        /// position to lay out.
        /// </summary>
        private interface ICounter
        {
            int Step(int by, ref int total, out int steps);
        }

        [Fact]
        public void ProxyReturnsOutAndRefValuesAtTheirParameterPositions()
        {
            // The proxy itself needs the .NET Framework remoting internals, so the out-argument
            // builder it hands to the return message is called directly.
            var parameters = typeof(Polymorph).GetNestedType("Parameters", BindingFlags.NonPublic);
            // The builder is made from Step's ParameterInfo array, so the positions it fills
            // follow Step's declared parameter order.
            var builder = (Delegate)parameters.GetMethod("GetOutAndRefParametersPolymorpher").Invoke(null, new object[] { typeof(ICounter).GetMethod("Step").GetParameters() });

            // Given 1, 11 and 7, the result keeps each value at index 0, 1 and 2, so the ref total
            // (11) and the out steps (7) come back where Step declares them.
            Assert.Equal(new object[] { 1, 11, 7 }, (object[])builder.DynamicInvoke(null, new object[] { 1, 11, 7 }));
        }

        private interface IPart { }

        private class Whole
        {
            /// <summary>
            /// A null target type is what this test relies on to have the member reported under its
            /// own declared type.
            /// </summary>
            [Polymorph.To(null)]
            public IPart Part => null;

            [Polymorph.To(null)]
            public ICounter Counter() => null;
        }

        [Fact]
        public void MembersMarkedWithoutATypeAreReachedAsTheirOwnType()
        {
            var types = Polymorph.ToAttribute.GetPolymorphToTypes(typeof(Whole));

            // Both the property and the method count as marked members.
            Assert.Contains(types, t => t.Item1 == typeof(IPart));
            Assert.Contains(types, t => t.Item1 == typeof(ICounter));
        }
    }
}
