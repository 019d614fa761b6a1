namespace SpineSkinTemplateTestBeta.Scripts
{
    /// <summary>
    /// The attribute names Init as the method to invoke when the mod is initialized.
    /// </summary>
    [MegaCrit.Sts2.Core.Modding.ModInitializer("Init")]
    public static class Entry
    {
        public static void Init()
        {
            // Runs before patching, so the pack is mounted before any patched method tries to load
            // a skin.
            EnsurePckLoaded();
            var harmony = new HarmonyLib.Harmony("Teltalor.mintmodskin2.universal");
            CombatAndRestSitePatches.Apply(harmony);
            MerchantPatches.Apply(harmony);
            MegaCrit.Sts2.Core.Logging.Log.Debug("SpineSkinTemplate_Universal initialized.");
        }

        private static void EnsurePckLoaded()
        {
            // The pack is looked for next to the mod's assembly. A null or empty directory, as
            // when Location is empty, skips pack loading.
            var modDir = System.IO.Path.GetDirectoryName(typeof(Entry).Assembly.Location);
            if (string.IsNullOrWhiteSpace(modDir))
            {
                return;
            }

            // Names are tried in order, so the Universal pack is used when both files exist.
            var candidates = new[]
            {
                System.IO.Path.Combine(modDir, "SpineSkinTemplate_Universal.pck"),
                System.IO.Path.Combine(modDir, "SpineSkinTemplate_TestBeta.pck")
            };

            string? pckPath = null;
            foreach (var candidate in candidates)
            {
                if (!System.IO.File.Exists(candidate))
                {
                    continue;
                }

                pckPath = candidate;
                break;
            }

            if (string.IsNullOrWhiteSpace(pckPath))
            {
                MegaCrit.Sts2.Core.Logging.Log.Debug("[SpineSkinTemplate_Universal] pck not found.");
                return;
            }

            var loaded = Godot.ProjectSettings.LoadResourcePack(pckPath);
            if (!loaded)
            {
                MegaCrit.Sts2.Core.Logging.Log.Debug(
                    $"[SpineSkinTemplate_Universal] failed to load pck: {pckPath}");
                return;
            }

            MegaCrit.Sts2.Core.Logging.Log.Debug(
                $"[SpineSkinTemplate_Universal] loaded pck: {pckPath}");
        }
    }
}
