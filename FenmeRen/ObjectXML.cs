/*
 * Writes an object of type T to a file as XML and reads it back with XmlSerializer. The reader and
 * writer are closed by using even when serialization throws, and exceptions reach the caller.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace FenmeRen
{
    static class ObjectXML<T> where T : class
    {
        static internal T Load(string path)
        {
            T serializableObject=null;
            Type t = typeof(T);

            using (TextReader reader = new StreamReader(path)) {
                XmlSerializer serializer = new XmlSerializer(t);
                // The as cast yields null rather than throwing if the root object is not a T.
                serializableObject = (serializer.Deserialize(reader) as T);
            }
            return serializableObject;
        }

        static internal void Save(T serializableObject, string path)
        {
            Type t = typeof(T);
            using (TextWriter writer = new StreamWriter(path)) {

                XmlSerializer serializer = new XmlSerializer(t);

                serializer.Serialize(writer, serializableObject);
            }

        }
    }
}
