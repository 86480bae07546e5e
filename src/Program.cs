/*
 * Sets process-wide ServicePointManager options for the web requests made later, then runs the
 * sign-in form as the main window until it closes.
 */
using System;
using System.Windows.Forms;

namespace BelviMex
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            System.Net.ServicePointManager.CertificatePolicy = new TrustAllCerts();

            // Idle pooled connections are dropped after 4750 milliseconds.
            System.Net.ServicePointManager.MaxServicePointIdleTime = 4750;
            Application.Run(new BelviMex.Forms.SignIn());
        }
    }


    public class TrustAllCerts : System.Net.ICertificatePolicy
    {
        public TrustAllCerts() { }
        public bool CheckValidationResult( System.Net.ServicePoint srvPoint, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Net.WebRequest request, int certificateProblem )
        {
          return true;
        }
    }
}
