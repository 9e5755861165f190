internal delegate void UpdateCallback();
