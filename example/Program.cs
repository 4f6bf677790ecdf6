using System;
using UnityEngine;

// Does the engine's part: a scene with the "Patch Resources" object and a texture in the asset
// store. Then it looks up a string, loads an atlas and switches the language.
static class Program
{
    static void Main()
    {
        var resources = new GameObject(PatchWorker.ResourcesName).AddComponent<PatchResources>();

        resources._atlases.Add(new PatchWorker.Atlas(PatchWorker.AtlasName));
        resources._stringKeys.Add("greeting");
        resources._strings.Add("Hello");
        resources._localizedStrings.Add("Bonjour");
        resources._stringLocales.Add((0 << 16) | (int)SystemLanguage.French);
        StandIn.Put(PatchWorker.AtlasName, new Texture2D(256, 128, TextureFormat.ARGB32, false, false) { name = PatchWorker.AtlasName });

        ULocale.currentLanguage = SystemLanguage.English;

        var worker = PatchWorker.singleton;

        Console.WriteLine(worker.StringForKey("greeting"));
        Console.WriteLine(worker.LoadAtlas(worker.FindAtlas(PatchWorker.AtlasName)));

        ULocale.currentLanguage = SystemLanguage.French;
        worker.ChangeLocale();
        Console.WriteLine(worker.StringForKey("greeting"));
    }
}
