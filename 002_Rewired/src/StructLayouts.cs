/// <summary>
/// Layout helpers; ByteQuad packs four bytes and is used for the version fields.
/// </summary>
internal static class StructLayouts
{
    internal struct ByteQuad
    {
        private byte m_byte0;

        private byte m_byte1;

        private byte m_byte2;

        private byte m_byte3;
    }
}
