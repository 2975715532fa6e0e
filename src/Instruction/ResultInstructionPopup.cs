/*
 * An instruction popup with empty init and open hooks; its only behaviour is closing the window
 * with false from the close button.
 */
using UnityEngine;

namespace Instruction
{
    class ResultInstructionPopup : Popup
    {

        public ResultInstructionPopup()
        {

        }

        protected override void OnInit()
        {

        }

        protected override void OnOpen()
        {

        }


        public void OnCloseButton()
        {
            CloseWindow(false);
        }
    }
}
