namespace System.Security.Principal
{
    using System.DirectoryServices;
    using System.DirectoryServices.AccountManagement;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Provides set of useful extensions for <see cref="IdentityReference"/>.
    /// </summary>
    public static class IdentityReferenceExtensions
    {
        /// <summary>
        /// Translates this <see cref="IdentityReference"/> into a <see cref="IdentityReference"/> of the specified generic type.
        /// </summary>
        /// <typeparam name="TIdentityReferenceType">
        /// An <see cref="IdentityReference"/>-derived type. This <see cref="IdentityReference"/> object is translated to an object of this type.
        /// </typeparam>
        /// <returns>
        /// A <see cref="TIdentityReferenceType"/> that corresponds to this <see cref="IdentityReference"/>.
        /// </returns>
        public static TIdentityReferenceType Translate<TIdentityReferenceType>(this IdentityReference @this)
            where TIdentityReferenceType : IdentityReference
        {
            // Throws when translation fails; use TryTranslate to get false instead.
            return (TIdentityReferenceType)@this.Translate(typeof(TIdentityReferenceType));
        }

        /// <summary>
        /// Translates this <see cref="IdentityReference"/> into a <see cref="IdentityReference"/> of the specified generic type or returns default value.
        /// </summary>
        /// <typeparam name="TIdentityReferenceType">
        /// An <see cref="IdentityReference"/>-derived type. This <see cref="IdentityReference"/> object is translated to an object of this type.
        /// </typeparam>
        /// <param name="throwException">
        /// True if is required throwing exception otherwise false.
        /// </param>
        /// <returns>
        /// A <see cref="TIdentityReferenceType"/> that corresponds to this <see cref="IdentityReference"/>.
        /// </returns>
        /// <remarks>
        /// This extension method is useful for ignoring exception.
        /// </remarks>
        public static TIdentityReferenceType Translate<TIdentityReferenceType>(this IdentityReference @this, bool throwException)
            where TIdentityReferenceType : IdentityReference
        {
            if (throwException)
            {
                return (TIdentityReferenceType)@this.Translate(typeof(TIdentityReferenceType));
            }

            TIdentityReferenceType translatedIdentityReference;
            return @this.TryTranslate(out translatedIdentityReference) ? translatedIdentityReference : default(TIdentityReferenceType);
        }

        /// <summary>
        /// Specifies whether specified generic type can be translated from this <see cref="IdentityReference"/>.
        /// </summary>
        /// <typeparam name="TIdentityReferenceType">
        /// Type that can be translated from this <see cref="IdentityReference"/>.
        /// </typeparam>
        /// <returns>
        /// True if can be translated otherwise false.
        /// </returns>
        public static bool IsValidTargetType<TIdentityReferenceType>(this IdentityReference @this)
            where TIdentityReferenceType : IdentityReference
            => @this.IsValidTargetType(typeof(TIdentityReferenceType));

        /// <summary>
        /// Attempts to translates this <see cref="IdentityReference"/> to instance of specified generic type.
        /// </summary>
        /// <typeparam name="TIdentityReferenceType">
        /// An <see cref="IdentityReference"/>-derived type. This <see cref="IdentityReference"/> object is translated to an object of this type.
        /// </typeparam>
        /// <param name="translatedIdentityReference">
        /// A <see cref="TIdentityReferenceType"/> that corresponds to this <see cref="IdentityReference"/>.
        /// </param>
        /// <returns>
        /// True if translation succeded otherwise False.
        /// </returns>
        public static bool TryTranslate<TIdentityReferenceType>(this IdentityReference @this, out TIdentityReferenceType translatedIdentityReference)
            where TIdentityReferenceType : IdentityReference
        {
            // The target type is checked first so an unsupported type returns false without
            // attempting a translation.
            var isValidTargetType = @this.IsValidTargetType(typeof(TIdentityReferenceType));

            try
            {
                translatedIdentityReference = isValidTargetType
                    ? (TIdentityReferenceType)@this.Translate(typeof(TIdentityReferenceType))
                    : default(TIdentityReferenceType);

                return isValidTargetType;
            }
            catch
            {
                translatedIdentityReference = default(TIdentityReferenceType);
                return false;
            }
        }

        /// <summary>
        /// Specifies whether can be created <see cref="DirectoryEntry"/> object based of this <see cref="IdentityReference"/> from local computer domain.
        /// </summary>
        /// <param name="directoryEntry">
        /// <see cref="DirectoryEntry"/> object or null if failed to create.
        /// </param>
        /// <returns>
        /// True if succeeded otherwise false.
        /// </returns>
        /// <remarks>
        /// Created object must be disposed after usage.
        /// </remarks>
        public static bool TryGetDomainDirectoryEntry(this IdentityReference @this, out DirectoryEntry directoryEntry)
        {
            if (@this.TryTranslate(out SecurityIdentifier securityIdentifier) == false)
            {
                directoryEntry = null;
                return false;
            }

            var directoryPath = string.Format(CultureInfo.InvariantCulture, "LDAP://<SID={0}>", securityIdentifier.Value);

            try
            {
                // Creates the entry only if it exists, so true always comes with a non-null entry
                // that the caller must dispose.
                return (directoryEntry = DirectoryEntry.Exists(directoryPath) ? new DirectoryEntry(directoryPath) : null) != null;
            }
            catch
            {
                directoryEntry = null;
                return false;
            }
        }

        /// <summary>
        /// Looks up a local machine principal by SID and returns a fresh entry on its path, because
        /// the principal and its underlying object are disposed on leaving the using block.
        /// </summary>
        private static bool TryGetMachineDirectoryEntryByNTAccount(this IdentityReference @this, out DirectoryEntry directoryEntry)
        {
            if (@this.TryTranslate(out SecurityIdentifier securityIdentifier) == false)
            {
                directoryEntry = null;
                return false;
            }

            try
            {
                using (var principalContext = new PrincipalContext(ContextType.Machine))
                using (var principalInformation = Principal.FindByIdentity(principalContext, IdentityType.Sid, securityIdentifier.Value))
                {
                    if (principalInformation == null)
                    {
                        directoryEntry = null;
                        return false;
                    }

                    var underlyingDirectoryEntry = principalInformation.GetUnderlyingObject() as DirectoryEntry;

                    return (directoryEntry =
                        underlyingDirectoryEntry != null && DirectoryEntry.Exists(underlyingDirectoryEntry.Path)
                            ? new DirectoryEntry(underlyingDirectoryEntry.Path)
                            : null) != null;
                }
            }
            catch
            {
                directoryEntry = null;
                return false;
            }
        }

        private static bool TryGetMachineDirectoryEntryBySecurityIdentifier(this IdentityReference @this, out DirectoryEntry directoryEntry)
        {
            if (@this.TryTranslate(out NTAccount ntAccount) == false)
            {
                directoryEntry = null;
                return false;
            }

            try
            {
                var directoryPath = string.Format(CultureInfo.InvariantCulture, "WinNT://{0}", ntAccount.Value.Replace('\\', '/'));
                return (directoryEntry = DirectoryEntry.Exists(directoryPath) ? new DirectoryEntry(directoryPath) : null) != null;
            }
            catch
            {
                directoryEntry = null;
                return false;
            }
        }

        /// <summary>
        /// Specifies whether can be created new <see cref="DirectoryEntry"/> object based of this <see cref="IdentityReference"/> from local computer machine.
        /// </summary>
        /// <param name="directoryEntry">
        /// <see cref="DirectoryEntry"/> object or null if failed to create.
        /// </param>
        /// <returns>
        /// True if succeeded otherwise false.
        /// </returns>
        /// <remarks>
        /// Created object must be disposed after usage.
        /// </remarks>
        public static bool TryGetMachineDirectoryEntry(this IdentityReference @this, out DirectoryEntry directoryEntry)
        {
            // The principal lookup runs first; the WinNT path is tried only if it fails.
            return TryGetMachineDirectoryEntryByNTAccount(@this, out directoryEntry) || TryGetMachineDirectoryEntryBySecurityIdentifier(@this, out directoryEntry);
        }

        /// <summary>
        /// Specifies whether can be created <see cref="DirectoryEntry"/> object based of this <see cref="IdentityReference"/> from local computer domain or machine.
        /// </summary>
        /// <param name="directoryEntry">
        /// <see cref="DirectoryEntry"/> object or null if failed to create.
        /// </param>
        /// <returns>
        /// True if succeeded otherwise false.
        /// </returns>
        /// <remarks>
        /// Created object must be disposed after usage.
        /// </remarks>
        public static bool TryGetDirectoryEntry(this IdentityReference @this, out DirectoryEntry directoryEntry)
            => @this.TryGetDomainDirectoryEntry(out directoryEntry) || @this.TryGetMachineDirectoryEntry(out directoryEntry);

        /// <summary>
        /// Specifies whether can be gotten distinguished name of this <see cref="IdentityReference"/> from local computer domain or machine.
        /// </summary>
        /// <param name="dn">
        /// Distinguished name or null if failed to create.
        /// </param>
        /// <returns>
        /// True if succeeded otherwise false.
        /// </returns>
        public static bool TryGetDistinguishedName(this IdentityReference @this, out string dn)
        {
            if (@this.TryTranslate<SecurityIdentifier>(out var securityIdentifier) == false
                || @this.TryGetDirectoryEntry(out var directoryEntry) == false)
            {
                dn = null;
                return false;
            }

            // Disposes the entry obtained above; the result is only the string property.
            using (directoryEntry)
            {
                // Takes the first string value and gives false if the property is missing or
                // empty.
                dn = directoryEntry.Properties["distinguishedName"].OfType<string>().FirstOrDefault();
                return dn != null;
            }
        }

        /// <summary>
        /// Specifies whether can be gotten windows identity from local computer domain or machine.
        /// </summary>
        /// <param name="windowsIdentity">
        /// Windows identity or null if failed to create.
        /// </param>
        /// <returns>
        /// True if succeeded otherwise false.
        /// </returns>
        /// <remarks>
        /// Created object must be disposed after usage.
        /// </remarks>
        public static bool TryGetWindowsIdentity(this IdentityReference @this, out WindowsIdentity windowsIdentity)
        {
            if (@this.TryTranslate<SecurityIdentifier>(out var securityIdentifier) == false
                || @this.TryGetDirectoryEntry(out var directoryEntry) == false)
            {
                windowsIdentity = null;
                return false;
            }

            using (directoryEntry)
            {
                // The identity is built from the user principal name, so an account without a name
                // in user@domain form yields false.
                var userPrincipalName = directoryEntry.Properties["userPrincipalName"].OfType<string>().FirstOrDefault();

                if (string.IsNullOrEmpty(userPrincipalName) || userPrincipalName.Contains("@") == false)
                {
                    windowsIdentity = null;
                    return false;
                }

                try
                {
                    // Creating an identity from a user principal name can fail depending on the
                    // domain and privileges; any failure becomes false.
                    windowsIdentity = new WindowsIdentity(userPrincipalName);
                    return true;
                }
                catch
                {
                    windowsIdentity = null;
                    return false;
                }
            }
        }
    }
}
