/// <summary>
/// Fifteen audio mixer group identifiers, with Master at 0 and Music at 14.
/// </summary>
public enum EAudioMixerGroup
{
	Master,
	Footsteps,
	Gunshots,
	Engine,
	UI,
	Impacts,
	Ambient,
	TireScreech,
	Vehicles,
	Voice,
	VoiceChat,
	SFX,
	Explosions,
	DuckSources,
	Music
}
