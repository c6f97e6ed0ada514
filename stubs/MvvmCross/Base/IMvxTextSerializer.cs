// Stand-in for MvvmCross 6.4 (not served by any registry): text (de)serialization contracts.
using System;
using System.IO;

namespace MvvmCross.Base
{
    public interface IMvxTextSerializer
    {
        T DeserializeObject<T>(string inputText);

        string SerializeObject(object toSerialise);

        object DeserializeObject(Type type, string inputText);
    }

    public interface IMvxJsonConverter : IMvxTextSerializer
    {
        T DeserializeObject<T>(Stream stream);
    }
}
