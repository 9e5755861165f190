internal interface IForceEffectPlayer
{
    void PlayEffect(int p0, float p1, bool p2);

    void StopEffects();
}
