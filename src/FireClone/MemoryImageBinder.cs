using System;
using System.Runtime.Serialization;

namespace FireClone
{
    /// <summary>
    /// Lets the BinaryFormatter make only the types that an image file holds, so a file from
    /// elsewhere cannot have it make any other object.
    /// </summary>
    class MemoryImageBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            foreach (Type type in new Type[] { typeof(MemoryImage), typeof(MemoryItem) })
            {
                if (type.FullName == typeName)
                    return type;
            }
            throw new SerializationException("Not part of an image file: " + typeName);
        }
    }
}
