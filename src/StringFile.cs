/*
 * Maps string keys to text; fileName is excluded from JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class StringFile : Dictionary<string, string>
{
    [JsonIgnore]
    public string fileName;
}
