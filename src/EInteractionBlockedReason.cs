/// <summary>
/// Blocked reasons: None carries no localization key, while the other two carry explicit popup
/// keys.
/// </summary>
public enum EInteractionBlockedReason
{
	None,
	[ExplicitLocalizationKey("InteractionPopup/BlockedReasons/NotRipeYet")]
	NotRipeYet,
	[ExplicitLocalizationKey("InteractionPopup/BlockedReasons/Dead")]
	Dead
}
