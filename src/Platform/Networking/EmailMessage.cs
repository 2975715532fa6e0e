using UnityEngine;



namespace Platform.Networking
{
    //! \brief Parameters used to send an email.
    public class EmailMessage
    {
        //! \brief Creates a new instance with the given subject and body.
        //! \param[in] a_subject The email's subject.
        //! \param[in] a_body The email's body.
        public EmailMessage( string a_subject = null, string a_body = null )
        {
            // Null becomes an empty string, so Send never escapes null.
            m_subject = a_subject ?? string.Empty;
            m_body = a_body ?? string.Empty;
        }

        //! \brief Object's message.
        //! \details Read only.
        public string Body
        {
            get { return m_body; }
        }

        //! \brief Object's subject.
        //! \details Read only.
        public string Subject
        {
            get { return m_subject; }
        }

        //! \brief Opens the platform's email program passing the given parameters.
        //! \param[in] a_recipients List of mail's recipienst.
        public void Send( params string[] a_recipients )
        {
            // Recipients are joined with ';'. Passing no recipients, or null, gives an empty
            // address list.
            string lURL = string.Format( "mailto:{0}?subject={1}&body={2}", string.Join( ";", a_recipients ?? new string[0] ), EscapeEmailText( m_subject ), EscapeEmailText( m_body ) );

            Application.OpenURL ( lURL );
        }

        #region Private Methods
        /*////////////////////////////////////////////////////////////////////////////
        //  Private Methods
        ////////////////////////////////////////////////////////////////////////////*/
        private static string EscapeEmailText( string a_text )
        {
            // EscapeURL encodes spaces as '+', and mail clients reading a mailto link show that as
            // a literal plus sign. '%20' is used instead. A literal '+' in the text was already
            // encoded as %2B, so it is unaffected.
            return WWW.EscapeURL( a_text ).Replace( "+", "%20" ); // Fix a common "space" encoding issue.
        }
        #endregion

        #region Private Properties
        /*////////////////////////////////////////////////////////////////////////////
        //  Private Properties
        ////////////////////////////////////////////////////////////////////////////*/
        private string m_body;
        private string m_subject;
        #endregion
    } // class EmailMessage
} // namespace Platform.Networking
