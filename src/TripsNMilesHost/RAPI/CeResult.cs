using System;
using System.Collections.Generic;

namespace TripsNMilesHost.RAPI
{
    public enum RAPIResultCode
    {
        Success,
        Connect_Error,
        File_Not_Found_Error,
        Read_Error,
        Write_Error
    }

    public class CeResult
    {
        private List<string> m_errorMsgs = new List<string>();

        public bool Connected { get; set; }

        /// <summary>
        /// The code of the last error added; Success while none has been.
        /// </summary>
        public RAPIResultCode ResultCode { get; private set; }

        public bool Success
        {
            get { return m_errorMsgs.Count == 0; }
        }

        /// <summary>
        /// Every message added, one a line.
        /// </summary>
        public string ErrorMsg
        {
            get { return string.Join(Environment.NewLine, m_errorMsgs); }
        }

        public void AddErrorMsg(string strMsg, RAPIResultCode code)
        {
            m_errorMsgs.Add(strMsg);
            ResultCode = code;
        }
    }
}
