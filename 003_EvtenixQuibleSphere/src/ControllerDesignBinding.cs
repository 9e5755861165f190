namespace Evtenix.QuibleSphere
{
	/// <summary>
    /// A struct that stores both the information for a buttons texture and the element identifier it needs.
    /// This is used for the controller design. 
    /// </summary>
    internal struct ControllerDesignBinding
    {
        /// <summary>
        /// The button name/text to use.
        /// </summary>
        public string ButtonText
        {
            get; set;
        }

        /// <summary>
        /// The element identifier ID to use.
        /// </summary>
        public int ElementIdentifierID
        {
            get; set;
        }

        /// <summary>
        /// Keeps a button label together with the controller element identifier it maps to.
        /// </summary>
        public ControllerDesignBinding(string buttonName, int elementIdentifierID)
        {
            ButtonText = buttonName;
            ElementIdentifierID = elementIdentifierID;
        }
    }
}
