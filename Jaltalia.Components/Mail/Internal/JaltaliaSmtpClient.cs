/*
 * Configures an SmtpClient from one of three sources held in static fields shared by all
 * instances: an override host list and credential, a lazily applied server configuration, or the
 * client configuration file. The constructor applies settings at once unless a lazy configuration
 * is set, in which case EnsureConfigured fills hosts and credentials on demand. Hosts are kept as
 * a list, and with overrides the first one becomes Host.
 */
using Jaltalia.Configuration;
using Jaltalia.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;

namespace Jaltalia.Mail.Internal
{
    internal sealed partial class JaltaliaSmtpClient : SmtpClient, ISmtpClient
    {
        private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(JaltaliaSmtpClient));

        private static NetworkCredential? overrideCredential;
        private static List<string>? overrideHosts;

        private List<string>? hosts;
        private static ISmtpServerConfiguration? lazyConfiguration;

        internal JaltaliaSmtpClient()
            : base()
        {
            ApplyConfiguration();
        }

        internal static void OverrideDefaultConfiguration(IEnumerable<string> hosts, string userName, string password)
        {
            if (hosts == null) throw new ArgumentNullException(nameof(hosts));

            overrideHosts = hosts.ToList();
            overrideCredential = new NetworkCredential(userName, password);
        }

        internal static void OverrideLazyConfiguration(ISmtpServerConfiguration configuration)
        {
            lazyConfiguration = configuration;
        }

        private void ApplyConfiguration()
        {
            // With a lazy configuration present nothing is read here, and EnsureConfigured
            // supplies hosts and credentials later.
            if (lazyConfiguration is not null)
                return;

            // Config-file credentials are set only when both user name and password exist, and
            // override credentials applied below replace them.
            if (Credentials == null
                && JaltaliaClientConfigurationSection.IsAvailable)
            {
                var userName = JaltaliaClientConfigurationSection.Settings.MailUserName;
                if (userName is not null)
                {
                    var password = JaltaliaClientConfigurationSection.Settings.MailPassword;
                    if (password is not null)
                    {
                        Credentials = new NetworkCredential(userName, password);
                    }
                }
            }

            if (overrideHosts.IsNullOrEmpty())
            {
                ApplyConfigFileConfiguration();
                return;
            }

            ApplyOverrideConfiguration();
        }

        private void ApplyOverrideConfiguration()
        {
            hosts = overrideHosts;
            Credentials = overrideCredential;
            Host = hosts?[0];
            DeliveryMethod = SmtpDeliveryMethod.Network;
        }

        private void EnsureConfigured()
        {
            if (lazyConfiguration is null) return;
            // Fills the instance only once: after hosts and credentials are set, later calls
            // return early.
            if (hosts != null
                && Credentials != null)
                return;

            hosts = lazyConfiguration.Servers.ToList();
            Credentials = new NetworkCredential(lazyConfiguration.UserName, lazyConfiguration.Password);
        }

        #region Overrides

        protected override void Dispose(bool disposing)
        {
            // Managed disposal reaches the base only when a host was set; otherwise the base is
            // called with false.
            if (disposing && Host is not null)
                base.Dispose(disposing);
            else base.Dispose(false);
        }

        #endregion

        public void Close()
        {
            Dispose(true);
        }

        /// <summary>
        /// A host counts as exhausted when it is no longer the current Host.
        /// </summary>
        private bool HostExhausted(string host) => host != Host;
    }
}
