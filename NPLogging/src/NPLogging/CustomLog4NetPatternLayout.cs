/*
 * Pattern layout whose %message conversion is rendered by CustomLog4NetPattern, so messages lose
 * raw line breaks.
 */
using log4net.Layout;
using log4net.Util;

namespace NPLogging
{
    public class CustomLog4NetPatternLayout : PatternLayout
    {
        public CustomLog4NetPatternLayout()
        {
            AddConverter
            (
                new ConverterInfo
                {
                    Name = "message",
                    Type = typeof(CustomLog4NetPattern)
                }
            );
        }
    }
}
