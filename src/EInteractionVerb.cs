/// <summary>
/// Sixteen interaction verbs valued 0 to 15 in declaration order, each but one tagged with an
/// explicit localization key under InteractionPopup/InteractionVerbs/ that ends in the member's own
/// name. Any lookup that reads the attribute must cope with the one verb that has none.
/// </summary>
public enum EInteractionVerb
{
	[ExplicitLocalizationKey("InteractionPopup/InteractionVerbs/Interact")]
	Interact,
	[ExplicitLocalizationKey("InteractionPopup/InteractionVerbs/OpenInterface")]
	OpenInterface,
	[ExplicitLocalizationKey("InteractionPopup/InteractionVerbs/Pickup")]
	Pickup,
	[ExplicitLocalizationKey("InteractionPopup/InteractionVerbs/Drive")]
	Drive,
	[ExplicitLocalizationKey("InteractionPopup/InteractionVerbs/Sit")]
	Sit,
	[ExplicitLocalizationKey("InteractionPopup/InteractionVerbs/Arm")]
	Arm,
	[ExplicitLocalizationKey("InteractionPopup/InteractionVerbs/Diffuse")]
	Diffuse,
	[ExplicitLocalizationKey("InteractionPopup/InteractionVerbs/Gather")]
	Gather,
	[ExplicitLocalizationKey("InteractionPopup/InteractionVerbs/Close")]
	Close,
	[ExplicitLocalizationKey("InteractionPopup/InteractionVerbs/Open")]
	Open,
	[ExplicitLocalizationKey("InteractionPopup/InteractionVerbs/Ignite")]
	Ignite,
	[ExplicitLocalizationKey("InteractionPopup/InteractionVerbs/Extinguish")]
	Extinguish,
	[ExplicitLocalizationKey("InteractionPopup/InteractionVerbs/NotReady")]
	NotReady,
	/// <summary>
	/// ItemIconDefer, value 13, is the only verb without an ExplicitLocalizationKey attribute.
	/// </summary>
	ItemIconDefer,
	/// <summary>
	/// Values follow declaration order, so Deposit is 14 and Cut is 15; inserting a member above
	/// them would renumber both.
	/// </summary>
	[ExplicitLocalizationKey("InteractionPopup/InteractionVerbs/Deposit")]
	Deposit,
	[ExplicitLocalizationKey("InteractionPopup/InteractionVerbs/Cut")]
	Cut
}
