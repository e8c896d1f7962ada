/*
 * Each do method only forwards its arguments to the matching event; the subscribing page code does
 * the actual work. Without a subscriber a void call does nothing, doGetTextID returns null and
 * doGetCursorPos returns 0. ComVisible(true) is what lets the hosted browser expose these public
 * methods to script.
 */
using System.Runtime.InteropServices;

namespace BatteryTester_BT2400HD
{
    /// <summary>
    /// Handed to the report page as ObjectForScripting: the page's script calls its methods
    /// (window.external.doEditData(id, text) and so on), each of which raises its event.
    /// </summary>
    [ComVisible(true)]
    public class ObjectForScriptingHelper
    {
        public delegate void didDeleteDataByArray(object objects);
        public delegate void didEditDataWithString(string sIndex, string sValue);
        public delegate void decodeEvent(string sIndex, string sValue);
        public delegate void saveIDEvent(string id);
        public delegate string getIDEvent();
        public delegate void saveCursorPosEvent(int cursorPos);
        public delegate int getCursorPosEvent();

        public event didDeleteDataByArray didDeleteData;
        public event didEditDataWithString didEditData;
        public event decodeEvent decodeWarrantyCode;
        public event saveIDEvent saveTextID;
        public event getIDEvent getTextID;
        public event saveCursorPosEvent saveCursorPos;
        public event getCursorPosEvent getCursorPos;

        /// <summary>
        /// An array from script arrives as a plain object and is passed to subscribers unconverted.
        /// </summary>
        public void doDeleteData(object objects)
        {
            didDeleteData?.Invoke(objects);
        }

        public void doEditData(string sIndex, string sValue)
        {
            didEditData?.Invoke(sIndex, sValue);
        }

        public void doDecodeWarrantyCode(string sIndex, string sValue)
        {
            decodeWarrantyCode?.Invoke(sIndex, sValue);
        }

        public void doSaveTextID(string id)
        {
            saveTextID?.Invoke(id);
        }

        public string doGetTextID()
        {
            // With several subscribers only the last one's return value comes back, as with any
            // multicast delegate.
            return getTextID?.Invoke();
        }

        public void doSaveCursorPos(int cursorPos)
        {
            saveCursorPos?.Invoke(cursorPos);
        }

        public int doGetCursorPos()
        {
            return getCursorPos == null ? 0 : getCursorPos();
        }
    }
}
