// Stand-in for the maker's LWP.Business.JSON helper, which no registry serves: hands on to
// Newtonsoft.Json.
using System.IO;
using Newtonsoft.Json;

namespace LWP.Business
{
    public static class JSON
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, Formatting.Indented);
        }

        public static void DumpToFile(string filePath, object value)
        {
            File.WriteAllText(filePath, Serialize(value));
        }

        public static T LoadFromFile<T>(string filePath)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(filePath));
        }
    }
}
