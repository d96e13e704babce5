using System;

namespace CustomExtensions
{
    /// <summary>
    /// Extensions for arrays
    /// </summary>
    public static class ArrayExtensions
    {
        /// <summary>
        /// Copies length elements starting at index into a new array. A range past the end throws.
        /// </summary>
        public static T[] SubArray<T>(this T[] data, int index, int length)
        {
            T[] result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
    }
}
