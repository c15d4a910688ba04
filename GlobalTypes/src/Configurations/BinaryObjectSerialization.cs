/*
 * Turns an object graph into a base64 string with BinaryFormatter and back again. Deserialization
 * goes through a nested binder that accepts a short list of type names and throws for every other
 * one, so a payload holding any other type ends in the catch block. Both methods print failures to
 * the console instead of throwing.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;


namespace GlobalTypes.Configurations
{
    public class BinaryObjectSerialization
    {
        public static string Serialization(object objToSerilize)
        {
            // Stays null if serializing fails, so callers get null rather than an exception.
            string returnString = null;
            using (var fs = new MemoryStream())
            {
                try
                {
                    IFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(fs, objToSerilize);
                    byte[] serBytes = fs.ToArray();
                    returnString = System.Convert.ToBase64String(serBytes);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e.Message + e.Data);
                }
                return returnString;
            }
        }

        /// <summary>
        /// On any failure, including a malformed base64 string or a refused type, the message is
        /// printed and deserializedObject keeps the value the caller passed in.
        /// </summary>
        public static void Deserialization(string serializedAsString64, ref object deserializedObject)
        {

            IFormatter formatter = new BinaryFormatter { Binder = new ExchangedTypesBinder() };
            try
            {
                byte[] serBytes = System.Convert.FromBase64String(serializedAsString64);

                using (var fs = new MemoryStream(serBytes))
                {
                    fs.Seek(0, SeekOrigin.Begin);
                    deserializedObject = formatter.Deserialize(fs);
                }
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.Message + e.Data);
            }

        }

        /// <summary>
        /// Lets through only the types that are exchanged in base64: the call synchro data and a
        /// date and time format (with its calendar). Any other type is refused.
        /// </summary>
        private class ExchangedTypesBinder : SerializationBinder
        {
            public override System.Type BindToType(string assemblyName, string typeName)
            {
                bool mscorlib = assemblyName.StartsWith("mscorlib,");
                // Because && binds tighter than ||, SynchroData must come from an assembly named
                // LaNet, while Guid and System.Globalization types must come from mscorlib.
                if (typeName == typeof(LaNet.Integration.SynchroData).FullName && assemblyName.StartsWith("LaNet,")
                    || mscorlib && (typeName == "System.Guid" || typeName.StartsWith("System.Globalization.")))
                {
                    // Returning null lets the formatter resolve the type in its default way, so
                    // acceptance rests only on the check above.
                    return null;
                }
                // Deserialize throws this out to the catch block in Deserialization, which prints
                // it.
                throw new SerializationException("Type not allowed: " + typeName);
            }
        }
    }




}
