// Stand-in for the outline effect package's Outline component (the package is not in the
// repository). The real one draws an outline around its renderer in one of the effect's colours
// while enabled; nothing is drawn here: the component only holds which colour and whether it is on.
using UnityEngine;

namespace cakeslice {

    public class Outline : MonoBehaviour {

        /// <summary>Index of the outline colour in the effect's list of colours.</summary>
        public int color;
    }
}
