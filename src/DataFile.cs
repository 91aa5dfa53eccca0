/*
 * Holds the content of one JSON data file: objects, staff, parameters, sounds, mod info and side
 * objectives; fileName is excluded from JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class DataFile
{
    [JsonIgnore]
    public string fileName;
    public List<ObjectSpec> objects;
    public List<StaffDesign> staff;
    public Parameters parameters;
    public List<AudioClipData> sounds;
    public List<ModInfo> info;
    public List<SideObjective> sideObjectives;
}
