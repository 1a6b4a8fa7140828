/*
 * Event data for one candidate name. Name starts as the candidate and a handler may replace it.
 * Accepted starts true, and a handler sets it false to reject the name. UserData and
 * IsFirstAttempt are fixed at construction and give the handler context for its decision.
 */
using System;

namespace C1.Data
{
    internal class NameConflictEventArgs : EventArgs
    {
        internal NameConflictEventArgs(string name, object userData, bool firstAttempt)
        {
            m_name = name;
            m_userData = userData;
            m_firstAttempt = firstAttempt;
        }
        private object m_userData;
        private bool m_firstAttempt;
        private string m_name = "";
        private bool m_allowName = true;

        internal bool Accepted
        {
            get
            {
                return m_allowName;
            }
            set
            {
                m_allowName = value;
            }
        }

        internal string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        internal object UserData 
        {
            get 
            { 
                return m_userData; 
            } 
        }

        internal bool IsFirstAttempt 
        { 
            get 
            { 
                return m_firstAttempt; 
            } 
        }
    }
}
