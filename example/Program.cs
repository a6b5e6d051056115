// Does the mod loader's part: the scene object "BepInEx_Manager" gets the plug-in, whose Awake
// runs. Then prints the Engineer's special skill variants by display name.
using System;
using IxneVio;
using RoR2;
using UnityEngine;

EngiTweaks plugin = new GameObject("BepInEx_Manager").AddComponent<EngiTweaks>();
foreach (var variant in plugin.engiBodyPrefab.GetComponent<SkillLocator>().special.skillFamily.variants)
{
    Console.WriteLine(Language.GetString(variant.skillDef.skillNameToken));
}
