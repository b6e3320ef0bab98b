/*
 * Runs a delegate under another Windows account: the credentials are logged on through
 * SimpleImpersonation with a mapped logon type and the default provider, and the token is passed
 * to WindowsIdentity.RunImpersonated, which returns to the caller's identity when the delegate
 * finishes.
 */
using System;
using System.Security.Principal;

using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    public static class Impersonator
    {
        public static void RunAsUser(string userName, string password, LogonType logonType, Action action)
        {
            WindowsIdentity.RunImpersonated(new SimpleImpersonation.UserCredentials(userName, password).LogonUser(MapLogonType(logonType), SimpleImpersonation.LogonProvider.Default), action);
        }
        public static T RunAsUser<T>(string userName, string password, LogonType logonType, Func<T> function)
        {
            return WindowsIdentity.RunImpersonated(new SimpleImpersonation.UserCredentials(userName, password).LogonUser(MapLogonType(logonType), SimpleImpersonation.LogonProvider.Default), function);
        }
        /// <summary>
        /// Only Interactive and Network are mapped; any other value throws
        /// ArgumentOutOfRangeException before a logon is attempted.
        /// </summary>
        static SimpleImpersonation.LogonType MapLogonType(LogonType logonType)
        {
            switch (logonType)
            {
                case LogonType.Interactive:
                    return SimpleImpersonation.LogonType.Interactive;
                case LogonType.Network:
                    return SimpleImpersonation.LogonType.Network;
                default:
                    throw new ArgumentOutOfRangeException(nameof(logonType), logonType, null);
            }
        }
    }
}
