/*
 * Names a trait update: a target ID, the trait type and an untyped new value.
 */
namespace jalrovex.SDK.EVE.SmartHome
{
    public class UpdateTraitInfo
    {
        public string ID { get; set; } = "";

        public EVETraitType TraitType { get; set; } = EVETraitType.UNKNOWN;

        public object Value { get; set; }
    }
}
