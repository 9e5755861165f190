// Stand-in for the input library core (Rewired): button values kept once per update loop, so a
// press that comes and goes between two frames of one loop is still seen by that loop once.
using Rewired.Config;

namespace Rewired {

    public class ButtonLoopSet {

        private readonly ButtonSet[] _sets;
        private ButtonSet _current;

        public ButtonSet Current {
            get { return _current; }
        }

        public ButtonLoopSet(UpdateLoopSetting updateLoops, int count) {
            _sets = new ButtonSet[3];
            for(int i = 0; i < _sets.Length; i++) {
                // Loops that are not enabled share the Update set.
                if(i == 0 || (updateLoops & (UpdateLoopSetting)(1 << i)) != 0) _sets[i] = new ButtonSet(count);
                else _sets[i] = _sets[0];
            }
            _current = _sets[0];
        }

        public void SetUpdateLoop(UpdateLoopType updateLoop) {
            _current = _sets[(int)updateLoop];
        }

        public void SetValue(int index, bool value, double timestamp) {
            for(int i = 0; i < _sets.Length; i++) {
                if(i > 0 && _sets[i] == _sets[0]) continue;
                _sets[i].SetValue(index, value);
            }
        }

        public class ButtonSet {

            public readonly bool[] value;
            /// <summary>
            /// The value, or true if it was true at any time since the loop's last frame ended.
            /// </summary>
            public readonly bool[] effectiveValue;
            private readonly bool[] _wasTrue;

            public ButtonSet(int count) {
                value = new bool[count];
                effectiveValue = new bool[count];
                _wasTrue = new bool[count];
            }

            public void SetValue(int index, bool newValue) {
                value[index] = newValue;
                if(newValue) _wasTrue[index] = true;
                effectiveValue[index] = newValue || _wasTrue[index];
            }

            public void ClearWasTrueThisFrame() {
                for(int i = 0; i < value.Length; i++) {
                    _wasTrue[i] = false;
                    effectiveValue[i] = value[i];
                }
            }
        }
    }
}
