/*
 * Converts objects to Base64 text with BinaryFormatter and back, as a plain pair and a
 * GZip-compressed pair. Text must be read back by the method of the same pair. The serialized
 * types must be marked serializable, or BinaryFormatter throws SerializationException.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;

namespace TEO
{
    public class Serialisation
    {
        public static string Serialize(object value)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, value);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static object Deserialize(string value)
        {
            using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(value)))
            {
                return new BinaryFormatter().Deserialize(ms);
            }
        }

        /// <summary>
        /// Objekt gepackt als Base64-Text
        /// </summary>
        public static string SerializeStrCompressed(object value)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The GZipStream must be disposed before ms.ToArray(), so that its last block and
                // footer reach ms. ToArray still works after ms has been closed along with it.
                using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress))
                {
                    new BinaryFormatter().Serialize(zip, value);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static object DeSerializeStrCompressed(string value)
        {
            // Disposing the GZipStream also disposes the MemoryStream it wraps.
            using (GZipStream zip = new GZipStream(new MemoryStream(Convert.FromBase64String(value)), CompressionMode.Decompress))
            {
                return new BinaryFormatter().Deserialize(zip);
            }
        }
    }
}
