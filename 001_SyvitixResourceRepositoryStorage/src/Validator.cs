using System;

namespace Syvitix.ResourceRepository.Common
{
    /// <summary>
    /// Argument checks shared by the storage code.
    /// </summary>
    public static class Validator
    {
        /// <summary>
        /// Throws when <paramref name="argument"/> is null, empty or white space.
        /// </summary>
        /// <param name="argument">The argument.</param>
        /// <param name="argumentName">The name of the argument.</param>
        public static void ValidateArgument(string argument, string argumentName)
        {
            ValidateNotNull(argument, argumentName);
            if (string.IsNullOrWhiteSpace(argument))
            {
                throw new ArgumentException("The argument must not be empty or white space.", argumentName);
            }
        }

        /// <summary>
        /// Throws an <see cref="ArgumentNullException"/> when <paramref name="argument"/> is null.
        /// </summary>
        /// <param name="argument">The argument.</param>
        /// <param name="argumentName">The name of the argument.</param>
        public static void ValidateNotNull(object argument, string argumentName)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(argumentName);
            }
        }
    }
}
