using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Common.Nexus
{
    public static class LogMaker
    {
        public delegate ILogger Factory(string name);

        /// <summary>
        /// The factory of loggers that write to the console.
        /// </summary>
        public static readonly Factory Console = name => new ConsoleLogger(name);

        public static ILogger GetClassLogger(this Factory factory, Type type)
        {
            return factory(type.Name);
        }

        public static ILogger GetClassLogger(this Factory factory, string name)
        {
            return factory(name);
        }

        /// <summary>
        /// Names the logger after the class whose code calls this.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILogger GetCurrentClassLogger(Factory factory)
        {
            return GetClassLogger(factory, new StackFrame(1, false).GetMethod().DeclaringType);
        }
    }
}
