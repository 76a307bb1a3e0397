/*
 * Small extension helpers used across the app: cast shortcuts, a null-checked string.Format
 * wrapper, Windows-1251 byte decoding and deep copying through a binary serialization round trip.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace SIInformer2.Utils
{
    public static class Extension
    {
        /// <summary>
        /// Вернуть как
        /// </summary>
        public static T As<T>(this object obj) where T : class
        {
            return obj as T;
        }

        public static T Like<T>(this object obj)
        {
            // Unlike As, this is a hard cast: it throws InvalidCastException on a wrong type and
            // also works for value types.
            return (T)obj;
        }

        public static bool Is<T>(this object obj)
        {
            return obj is T;
        }

        /// <summary>
        /// Сокращенный вызов String.Format
        /// </summary>
        public static string Fmt(this string format, params object[] args)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }
            return String.Format(format, args);
        }

        public static string ConvertToString(this byte[] data)
        {
            return Encoding.GetEncoding("windows-1251").GetString(data);
        }

        public static T DeepCopy<T>(this T item)
        {
            // Serializes the whole object graph into memory and reads it back, giving an
            // independent copy; every type in the graph must be serializable or Serialize throws.
            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();
            formatter.Serialize(stream, item);
            stream.Seek(0, SeekOrigin.Begin);
            T result = (T)formatter.Deserialize(stream);
            stream.Close();
            return result;
        }
    }
}
