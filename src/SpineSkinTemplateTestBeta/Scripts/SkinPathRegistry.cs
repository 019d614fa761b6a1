namespace SpineSkinTemplateTestBeta.Scripts
{
    internal static class SkinPathRegistry
    {
        /// <summary>
        /// Combat has five entries, while the rest-site and merchant tables have three, so Ironclad
        /// and Silent are reskinned only in combat.
        /// </summary>
        public static string? GetCombatSkinPath(string characterTypeName)
        {
            return characterTypeName switch
            {
                "Ironclad" => "res://spineskins/ironclad/skeleton.tres",
                "Silent" => "res://spineskins/silent/skeleton.tres",
                "Defect" => "res://spineskins/defect_skin.tres",
                "Necrobinder" => "res://spineskins/necro/skeleton.tres",
                "Regent" => "res://spineskins/regent/skeleton.tres",
                _ => null
            };
        }

        /// <summary>
        /// Matching is on the exact string, so "defect" returns null while "Defect" gets a path.
        /// </summary>
        public static string? GetRestSiteSkinPath(string characterTypeName)
        {
            return characterTypeName switch
            {
                "Defect" => "res://spineskins/rest_site_defect_skin.tres",
                "Necrobinder" => "res://spineskins/rest_site_necrobinder_skin.tres",
                "Regent" => "res://spineskins/rest_site_regent_skin.tres",
                _ => null
            };
        }

        public static string? GetMerchantSkinPath(string characterTypeName)
        {
            return characterTypeName switch
            {
                "Defect" => "res://spineskins/merchant_defect_skin.tres",
                "Necrobinder" => "res://spineskins/merchant_necrobinder_skin.tres",
                "Regent" => "res://spineskins/merchant_regent_skin.tres",
                _ => null
            };
        }
    }
}
