/*
 * Holds display settings for the message-center notes and the tooltip in static fields. Load
 * builds one instance, and its constructor, on the first call only, fills every field with a
 * built-in default and then overwrites each with a same-named value from a fixed key under
 * HKEY_LOCAL_MACHINE. Later calls leave the fields untouched, so the registry is read at most once
 * per process, and the fields should be read only after Load has run.
 */
using System.Linq;
using Microsoft.Win32;

namespace LanteRix
{
    public class Configulation
    {
        /// <summary>
        /// Set by the first instance constructed; once non-null, later instances do nothing.
        /// </summary>
        public static Configulation config;

        // Notification windows x.
        public static int MessageCenterNonCriticalX;
        public static int MessageCenterCriticalX;

        // Number of messages to display at the same time.
        public static int MessageCenterNonCriticalMaxCount;
        public static int MessageCenterCriticalMaxCount;

        // Intervals until the next message is displayed.
        public static int MessageCenterNonCriticalInterval;
        public static int MessageCenterCriticalInterval;

        // Notification windows size.
        public static int MessageCenterNoteWidth;
        public static int MessageCenterNoteHeight;

        // Message manager initialization settings.
        public static int MessageCenterInitializeTimer;
        public static int MessageCenterInitializeRetryCount;

        // Font size.
        public static int MessageCenterFontSize;

        // Line spacing.
        public static int MessageCenterLineSpacing;

        // Tooltip display enabled.
        public static int EnableTooltip;

        #region Read Configulation

        public static void Load()
        {
            new Configulation();
        }

        public Configulation()
        {
            // Guard so that only the first instance sets defaults and reads the registry.
            if (config == null)
            {
                config = this;
                // Default values
                SetDefaultValue();
                // Read from registry
                ReadRegistry();
            }
        }

        private void SetDefaultValue()
        {
            MessageCenterNonCriticalX = 880;
            MessageCenterCriticalX = 600;

            MessageCenterNonCriticalMaxCount = 4;
            MessageCenterCriticalMaxCount = 2;

            MessageCenterNonCriticalInterval = 50;
            MessageCenterCriticalInterval = 50;

            MessageCenterNoteWidth = 220;
            MessageCenterNoteHeight = 110;

            MessageCenterInitializeRetryCount = 6;
            MessageCenterInitializeTimer = 10;

            MessageCenterFontSize = 13;

            MessageCenterLineSpacing = 1;

            EnableTooltip = 0;
        }

        private void ReadRegistry()
        {
            RegistryKey reg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\SOLVIMEX\BulletinBoard\SOLVIMEX Board");
            // A missing key leaves every field at its default.
            if (reg == null) return;

            GetValue(reg, "MessageCenterNonCriticalX", ref MessageCenterNonCriticalX);
            GetValue(reg, "MessageCenterCriticalX", ref MessageCenterCriticalX);

            GetValue(reg, "MessageCenterNonCriticalMaxCount", ref MessageCenterNonCriticalMaxCount);
            GetValue(reg, "MessageCenterCriticalMaxCount", ref MessageCenterCriticalMaxCount);

            GetValue(reg, "MessageCenterNonCriticalInterval", ref MessageCenterNonCriticalInterval);
            GetValue(reg, "MessageCenterCriticalInterval", ref MessageCenterCriticalInterval);

            GetValue(reg, "MessageCenterNoteWidth", ref MessageCenterNoteWidth);
            GetValue(reg, "MessageCenterNoteHeight", ref MessageCenterNoteHeight);

            GetValue(reg, "MessageCenterInitializeRetryCount", ref MessageCenterInitializeRetryCount);
            GetValue(reg, "MessageCenterInitializeTimer", ref MessageCenterInitializeTimer);

            GetValue(reg, "MessageCenterFontSize", ref MessageCenterFontSize);

            GetValue(reg, "MessageCenterLineSpacing", ref MessageCenterLineSpacing);

            GetValue(reg, "EnableTooltip", ref EnableTooltip);
        }

        private void GetValue(RegistryKey reg, string name, ref int value)
        {
            // RegistryKey.GetValue returns the passed default when the name is absent, so the
            // current value is kept; for example, with no MessageCenterFontSize entry the font
            // size stays 13. A present value is cast to int, so it is expected to be stored as a
            // DWORD.
            value = (int)reg.GetValue(name, value);
        }

        private void GetValue(RegistryKey reg, string name, ref string value)
        {
            // Same keep-current-value pattern for string-typed entries.
            value = (string)reg.GetValue(name, value);
        }

        #endregion
    }
}
