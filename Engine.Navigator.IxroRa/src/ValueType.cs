/*
 * The three kinds of value: string, double and date-time.
 */
using System;

namespace Engine.Navigator.IxroRa
{
    public enum ValueType
    {
        String,
        Double,
        DateTime
    }
}
