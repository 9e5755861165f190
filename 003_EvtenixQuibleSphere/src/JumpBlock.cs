/*
 * Pickup that carries a whole-number jump count, read from the Jumps Amount float variable at
 * Start and updated whenever that variable changes. The int cast truncates toward zero, so 2.9
 * becomes 2.
 */
namespace Evtenix.QuibleSphere
{
    internal class JumpBlock : PickupBlock
    {
        private ObjectVariables m_Variables;

        private const string JUMPS_AMOUNT_VARIABLE = "Jumps Amount";

        public int JumpAmount { get; set; }

        private void Start()
        {
            if (m_Variables == null)
            {
                m_Variables = GetComponent<ObjectVariables>();
            }

            JumpAmount = (int)m_Variables.GetFloat(JUMPS_AMOUNT_VARIABLE);
        }

        protected override void OnEnabled()
        {
            // Fetched here as well as in Start, whichever of the two runs first.
            if (m_Variables == null)
            {
                m_Variables = GetComponent<ObjectVariables>();
            }

            m_Variables.OnFloatChanged += OnFloatChanged;
        }

        protected override void OnDisabled()
        {
            m_Variables.OnFloatChanged -= OnFloatChanged;
        }

        private void OnFloatChanged(string fieldName, float value)
        {
            if (fieldName.Equals(JUMPS_AMOUNT_VARIABLE))
            {
                JumpAmount = (int)value;
            }
        }
    }
}
