/*
 * Tracks seven keys as per-frame edge states on top of Unity's Input.GetKey polling. Each Key
 * value indexes two parallel lists: the bound KeyCode and the current KeyState. update() must run
 * once per frame. It reads each key's raw down flag and moves that key's state on through onKey_
 * or offKey_. The isTrig, isRelease and isOn queries and their Any variants then read the stored
 * states without calling Input again.
 */
using System.Collections.Generic;
using UnityEngine;
namespace MelbeFen.Controller
{
    public class Keyboard
    {
        /// <summary>
        /// The values double as list indexes, so their order must match the order of KeyCodes added
        /// in the constructor. InputKeyNum is the count (7); it sizes the lists and is not a
        /// bindable key.
        /// </summary>
        public enum Key
        {
            Left,
            Right,
            Up,
            Down,
            Z,
            X,
            C,
            InputKeyNum
        }

        /// <summary>
        /// KEY_PUSH and KEY_RELEASE last for exactly one update. A held key moves on to KEY_PRESS,
        /// and a released one falls back to KEY_NONE.
        /// </summary>
        private enum KeyState
        {
            KEY_NONE,
            KEY_PUSH,
            KEY_PRESS,
            KEY_RELEASE,
        }


        private List<KeyState> mKeyState = new List<KeyState>((int)Key.InputKeyNum);
        private List<KeyCode> mKeyCodes = new List<KeyCode>((int)Key.InputKeyNum);

        public Keyboard()
        {

            // The constructor's capacity argument only reserves space, so each slot must be added
            // before it can be indexed.
            for (int i = 0; i < (int)Key.InputKeyNum; ++i)
            {
                mKeyState.Add(KeyState.KEY_NONE);
            }

            mKeyCodes.Add(KeyCode.LeftArrow);
            mKeyCodes.Add(KeyCode.RightArrow);
            mKeyCodes.Add(KeyCode.UpArrow);
            mKeyCodes.Add(KeyCode.DownArrow);
            mKeyCodes.Add(KeyCode.Z);
            mKeyCodes.Add(KeyCode.X);
            mKeyCodes.Add(KeyCode.C);
        }

        /// <summary>
        /// True only on the first update() after the key went down; it is false again on the next
        /// update even if the key is still held.
        /// </summary>
        public bool isTrig(Key key)
        {
            return mKeyState[(int)key] == KeyState.KEY_PUSH;
        }

        public bool isRelease(Key key)
        {
            return mKeyState[(int)key] == KeyState.KEY_RELEASE;
        }

        /// <summary>
        /// Holding covers both the first frame (KEY_PUSH) and the later ones (KEY_PRESS).
        /// </summary>
        public bool isOn(Key key)
        {
            return mKeyState[(int)key] == KeyState.KEY_PUSH || mKeyState[(int)key] == KeyState.KEY_PRESS;
        }

        /// <summary>
        /// Returns on the first key found in that state; when nothing is pressed, every slot is
        /// checked and the result is false.
        /// </summary>
        public bool isTrigAny()
        {
            foreach (var v in mKeyState)
            {
                if (v == KeyState.KEY_PUSH)
                {
                    return true;
                }
            }
            return false;
        }

        public bool isReleaseAny()
        {
            foreach (var v in mKeyState)
            {
                if (v == KeyState.KEY_RELEASE)
                {
                    return true;
                }
            }
            return false;
        }

        public bool isOnAny()
        {
            foreach (var v in mKeyState)
            {
                if (v == KeyState.KEY_PUSH || v == KeyState.KEY_PRESS)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Changes only the binding. The key's current state is kept, and the new KeyCode is first
        /// read at the next update().
        /// </summary>
        public void setKey(Key key, KeyCode code)
        {
            mKeyCodes[(int)key] = code;
        }

        bool isInput_(Key key)
        {
            return Input.GetKey(mKeyCodes[(int)key]);
        }

        /// <summary>
        /// Each key is handled on its own, so the order of these blocks does not change the result.
        /// </summary>
        public void update()
        {
            if (isInput_(Key.Right))
            {
                updateOnKey_(Key.Right);
            }
            else
            {
                updateOffKey_(Key.Right);
            }

            if (isInput_(Key.Left))
            {
                updateOnKey_(Key.Left);
            }
            else
            {
                updateOffKey_(Key.Left);
            }

            if (isInput_(Key.Up))
            {
                updateOnKey_(Key.Up);
            }
            else
            {
                updateOffKey_(Key.Up);
            }

            if (isInput_(Key.Down))
            {
                updateOnKey_(Key.Down);
            }
            else
            {
                updateOffKey_(Key.Down);
            }

            if (isInput_(Key.Z))
            {
                updateOnKey_(Key.Z);
            }
            else
            {
                updateOffKey_(Key.Z);
            }

            if (isInput_(Key.X))
            {
                updateOnKey_(Key.X);
            }
            else
            {
                updateOffKey_(Key.X);
            }

            if (isInput_(Key.C))
            {
                updateOnKey_(Key.C);
            }
            else
            {
                updateOffKey_(Key.C);
            }
        }

        void updateOnKey_(Key key)
        {
            mKeyState[(int)key] = onKey_(mKeyState[(int)key]);
        }

        void updateOffKey_(Key key)
        {
            mKeyState[(int)key] = offKey_(mKeyState[(int)key]);
        }

        /// <summary>
        /// Moves on the state of a key that is down this frame. A key held for three updates from
        /// rest goes NONE to PUSH, then PRESS, then PRESS. A key pressed again right after a
        /// release goes from RELEASE straight to PUSH, so the new press still triggers.
        /// </summary>
        KeyState onKey_(KeyState current_key)
        {
            switch (current_key)
            {
                case KeyState.KEY_NONE:
                    return KeyState.KEY_PUSH;
                case KeyState.KEY_PUSH:
                    return KeyState.KEY_PRESS;
                case KeyState.KEY_PRESS:
                    return KeyState.KEY_PRESS;
                case KeyState.KEY_RELEASE:
                    return KeyState.KEY_PUSH;
                default:
                    return KeyState.KEY_NONE;
            }
        }
        /// <summary>
        /// Moves on the state of a key that is up: PUSH or PRESS become RELEASE for one update,
        /// then RELEASE settles to NONE.
        /// </summary>
        KeyState offKey_(KeyState current_key)
        {
            switch (current_key)
            {
                case KeyState.KEY_NONE:
                    return KeyState.KEY_NONE;
                case KeyState.KEY_PUSH:
                    return KeyState.KEY_RELEASE;
                case KeyState.KEY_PRESS:
                    return KeyState.KEY_RELEASE;
                case KeyState.KEY_RELEASE:
                    return KeyState.KEY_NONE;
                default:
                    return KeyState.KEY_NONE;
            }
        }
    }
}
