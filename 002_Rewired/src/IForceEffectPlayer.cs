/// <summary>
/// Plays a level on one motor, optionally stopping the others, or stops all effects.
/// </summary>
internal interface IForceEffectPlayer
{
    void PlayEffect(int motorIndex, float level, bool stopOthers);

    void StopEffects();
}
