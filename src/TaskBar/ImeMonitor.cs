/*
 * Reports the on-screen keyboard panel state by reading an integer vconf key, and raises
 * ImeStateChanged whenever vconf signals a change to that key.
 */
using System;

namespace TaskBar
{
    public enum ImePanelState
    {
        Hide,       //0
        WillHide,   //1
        Show,       //2
        WillShow,   //3
        DidHide,    //4
    }

    public class ImeMonitor
    {
        const string IME_STATE_KEY_NAME = "memory/isf/input_panel_state";

        public ImeMonitor()
        {
            InitializeVconf();
        }

        private void InitializeVconf()
        {
            VConfUtil.NotifyKeyChanged(IME_STATE_KEY_NAME, HandleChangedIme, IntPtr.Zero);
        }

        public event EventHandler<ImePanelState> ImeStateChanged;

        public bool IsImeVisible { 
            get 
            {
                var state = this.ImeState;
                // Show and WillShow both count as visible, so the keyboard is treated as up while
                // it is still appearing.
                return state == ImePanelState.Show || state == ImePanelState.WillShow; 
            }
        }
        public ImePanelState ImeState
        {
            get
            {
                // Each access reads the key afresh; nothing is cached between reads.
                int imeState;
                VConfUtil.GetInt(IME_STATE_KEY_NAME, out imeState);
                return (ImePanelState)imeState;
            }
        }

        void HandleChangedIme(IntPtr keyNode, IntPtr userData)
        {
            // The event carries the state read at the moment of the notification.
            ImeStateChanged?.Invoke(this, this.ImeState);
        }
    }
}
