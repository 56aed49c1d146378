/*
 * Argument and state checks that throw when they fail. ParamNotNull throws ArgumentNullException
 * with the parameter's name, and AssertNotNull throws InvalidOperationException. AssertIsTrue
 * throws a new exception of the given type, built by its parameterless constructor.
 */
using System;

namespace CalneVio
{
    /// <summary>Checks of arguments and of the program's own assumptions.</summary>
    public static class Validate
    {
        public static void ParamNotNull(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static void AssertNotNull(object value)
        {
            if (value == null)
            {
                throw new InvalidOperationException("A value that must be set is null.");
            }
        }

        public static void AssertIsTrue<TException>(bool condition) where TException : Exception, new()
        {
            if (!condition)
            {
                throw new TException();
            }
        }
    }
}
