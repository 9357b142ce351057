using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json.Serialization;

[Serializable]
[System.Runtime.InteropServices.ComVisible(false)]
public sealed class ApplicationError : ApplicationException
{
    public ApplicationError() { }
    public ApplicationError(string message) : base(message) { }
    public ApplicationError(string message, Exception inner) : base(message, inner) { }
    /// <summary>
    /// Serializable exceptions are rebuilt through this constructor, so it is needed for the type
    /// to deserialize.
    /// </summary>
    protected ApplicationError(
      System.Runtime.Serialization.SerializationInfo info,
      System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
}

[System.Runtime.InteropServices.ComVisible(false)]
public sealed class NameFormatter : NamingStrategy
{
    public NameFormatter(bool processDictionaryKeys, bool overrideSpecifiedNames)
    {
        ProcessDictionaryKeys = processDictionaryKeys;
        OverrideSpecifiedNames = overrideSpecifiedNames;
    }

    /// <summary>
    /// Runs the two-flag constructor first, then applies the third flag.
    /// </summary>
    public NameFormatter(bool processDictionaryKeys, bool overrideSpecifiedNames, bool processExtensionDataNames) : this(processDictionaryKeys, overrideSpecifiedNames)
    {
        ProcessExtensionDataNames = processExtensionDataNames;
    }

    public NameFormatter() { }

    protected override string ResolvePropertyName(string input) => StringUtils.ToKebabCase(input);
}

[System.Runtime.InteropServices.ComVisible(false)]
public sealed class SerializationErrorEventArgs : EventArgs
{
    readonly object value;
    readonly Newtonsoft.Json.Serialization.ErrorContext errorContext;

    public SerializationErrorEventArgs(object value, Newtonsoft.Json.Serialization.ErrorContext ctx)
    {
        this.value = value;
        errorContext = ctx;
    }

    public object Value => value;

    public Newtonsoft.Json.Serialization.ErrorContext GetErrorContext() => errorContext;
}

public sealed class DataProtector
{
    private static IntPtr DPAPI_PROMPT_NONE = IntPtr.Zero;
    private static ProtectionScope DPAPI_DEFAULT_SCOPE = ProtectionScope.CurrentUser;

    /// <summary>
    /// Uses the operating system to encrypt and save a string.
    /// </summary>
    /// <param name="userData">The string to encrypt.</param>
    /// <returns>The encrypted string.</returns>
    public static string Protect(string userData)
    {
        // Defaults are current-user scope, no entropy and no description.
        return Protect(DPAPI_DEFAULT_SCOPE, userData, String.Empty, String.Empty);
    }

    /// <param name="protectionScope">One of the values that specifies the scope of data protection to use.</param>
    /// <param name="userData">The string to encrypt.</param>
    /// <returns>The encrypted string.</returns>
    public static string Protect(ProtectionScope protectionScope, string userData)
    {
        return Protect(protectionScope, userData, String.Empty, String.Empty);
    }

    /// <param name="protectionScope">One of the values that specifies the scope of data protection to use.</param>
    /// <param name="userData">The string to encrypt.</param>
    /// <param name="optionalEntropy">An optional additional string used to increase the complexity of the encryption, or null for no additional complexity.</param>
    /// <returns>The encrypted string.</returns>
    public static string Protect(ProtectionScope protectionScope, string userData, string optionalEntropy)
    {
        return Protect(protectionScope, userData, optionalEntropy, String.Empty);
    }

    /// <param name="protectionScope">One of the values that specifies the scope of data protection to use.</param>
    /// <param name="userData">The string to encrypt.</param>
    /// <param name="optionalEntropy">An optional additional string used to increase the complexity of the encryption, or null for no additional complexity.</param>
    /// <param name="description">A description for the encrypted data.</param>
    /// <returns>The encrypted string.</returns>
    public static string Protect(ProtectionScope protectionScope, string userData, string optionalEntropy, string description)
    {
        // Null text is encrypted as empty, so decrypting it returns an empty string, not null.
        if (userData == null)
            userData = String.Empty;

        // Null and empty entropy produce the same bytes, so either may be passed when decrypting.
        if (optionalEntropy == null)
            optionalEntropy = String.Empty;

        // Text is UTF-8 encoded before encryption and the result is Base64 encoded; for example 16
        // encrypted bytes become 24 characters. Unprotect(string, ...) reverses both steps and
        // needs the same entropy string.
        return Convert.ToBase64String(Protect(protectionScope, Encoding.UTF8.GetBytes(userData), Encoding.UTF8.GetBytes(optionalEntropy), description));
    }

    /// <summary>
    /// Uses the operating system to encrypt a set of bytes.
    /// </summary>
    /// <param name="protectionScope">One of the values that specifies the scope of data protection to use.</param>
    /// <param name="userData">The bytes to encrypt.</param>
    /// <param name="optionalEntropy">An optional additional bytes used to increase the complexity of the encryption, or null for no additional complexity.</param>
    /// <param name="description">A description for the encrypted data.</param>
    /// <returns>The encrypted bytes.</returns>
    public static byte[] Protect(ProtectionScope protectionScope, byte[] userData, byte[] optionalEntropy, string description)
    {
        if (userData == null)
            userData = new Byte[0];

        if (optionalEntropy == null)
            optionalEntropy = new Byte[0];

        if (description == null)
            description = String.Empty;

        ProtectPromptStruct pinfo = new ProtectPromptStruct();
        InitPROMPTSTRUCT(ref pinfo);

        DataBlob userDataBlob = new DataBlob();
        DataBlob entropyBlob = new DataBlob();
        DataBlob resultBlob = new DataBlob();

        byte[] result;

        try
        {
            try
            {
                CreateDataBlob(userData, ref userDataBlob);
            }
            catch (Exception e)
            {
                throw new Exception("Problem allocating memory for user data", e);
            }

            try
            {
                CreateDataBlob(optionalEntropy, ref entropyBlob);
            }
            catch (Exception e)
            {
                throw new Exception("Problem allocating memory for entropy data", e);
            }

            // 0x1 is CRYPTPROTECT_UI_FORBIDDEN, so the call fails rather than showing a dialog.
            // Together with the empty prompt struct, encryption never waits on the user.
            int flags = 0x1;

            // 0x4 is CRYPTPROTECT_LOCAL_MACHINE, which lets any account on this machine decrypt.
            // Without it only the same Windows user can. Unprotect takes no scope because the
            // scope is stored inside the encrypted blob.
            if (protectionScope == ProtectionScope.LocalMachine)
                flags |= 0x4;

            bool success = CryptProtectData(ref userDataBlob, description, ref entropyBlob, IntPtr.Zero,
                                            ref pinfo, flags, ref resultBlob);

            if (!success)
            {
                // This must be read straight after the failed call. SetLastError on the import
                // makes the code available, and any later native call could overwrite it.
                int lastWin32Error = Marshal.GetLastWin32Error();

                throw new Exception("The operating system was unable to encrypt this data.",
                                    new Win32Exception(lastWin32Error));
            }

            result = new byte[resultBlob.Length];

            Marshal.Copy(resultBlob.pbData, result, 0, resultBlob.Length);
        }
        catch (Exception e)
        {
            // Every failure is wrapped again here, including the allocation errors thrown above.
            // Callers therefore always see this message, with the specific cause one or two levels
            // down in InnerException.
            throw new Exception("The operating system was unable to encrypt this data.", e);
        }
        finally
        {
            // Each buffer is freed only if its pointer was set. The blobs start zeroed, so a
            // failure partway through frees only what was allocated.
            if (userDataBlob.pbData != IntPtr.Zero)
                Marshal.FreeHGlobal(userDataBlob.pbData);

            if (resultBlob.pbData != IntPtr.Zero)
                Marshal.FreeHGlobal(resultBlob.pbData);

            if (entropyBlob.pbData != IntPtr.Zero)
                Marshal.FreeHGlobal(entropyBlob.pbData);
        }

        return result;
    }

    /// <summary>
    /// Uses the operating system to decrypt a string.
    /// </summary>
    /// <param name="encryptedData">The encrypted string to decrypt.</param>
    /// <param name="optionalEntropy">An optional additional string used to increase the complexity of the decryption, or null for no additional complexity.</param>
    /// <param name="description">A description for the encrypted data. <c>out</c> can be null.</param>
    /// <returns>The decrypted string.</returns>
    public static string Unprotect(string encryptedData, string optionalEntropy, out string description)
    {
        if (optionalEntropy == null)
            optionalEntropy = String.Empty;

        // encryptedData is not defaulted here. Convert.FromBase64String throws on null and on text
        // that is not valid Base64.
        return Encoding.UTF8.GetString(Unprotect(Convert.FromBase64String(encryptedData), Encoding.UTF8.GetBytes(optionalEntropy), out description));
    }

    /// <summary>
    /// Uses the operating system to decrypt a set of bytes.
    /// </summary>
    /// <param name="encryptedData">The encrypted bytes to decrypt.</param>
    /// <param name="optionalEntropy">An optional additional bytes used to increase the complexity of the decryption, or null for no additional complexity.</param>
    /// <param name="description">A description for the encrypted data. <c>out</c> can be null.</param>
    /// <returns>The decrypted bytes.</returns>
    public static byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy, out string description)
    {
        DataBlob resultBlob = new DataBlob();
        DataBlob entropyBlob = new DataBlob();
        DataBlob encryptedDataBlob = new DataBlob();
        // It must be assigned before being passed by ref. The API then fills it with the
        // description stored at encryption time.
        description = String.Empty;
        byte[] data;
        try
        {
            try
            {
                CreateDataBlob(encryptedData, ref encryptedDataBlob);
            }
            catch (Exception e)
            {
                throw new Exception("Problem allocating memory for encrypted data", e);
            }

            try
            {
                CreateDataBlob(optionalEntropy, ref entropyBlob);
            }
            catch (Exception e)
            {
                throw new Exception("Problem allocating memory for entropy data", e);
            }

            ProtectPromptStruct promptStruct = new ProtectPromptStruct();
            InitPROMPTSTRUCT(ref promptStruct);

            // This is the same UI-forbidding flag as in Protect; decryption needs no scope flag.
            int flags = 0x1;

            bool success = CryptUnprotectData(ref encryptedDataBlob, ref description, ref entropyBlob,
                                              IntPtr.Zero, ref promptStruct, flags, ref resultBlob);
            if (!success)
            {
                int lastWin32Error = Marshal.GetLastWin32Error();

                throw new Exception("The operating system was unable to decrypt this data.",
                                    new Win32Exception(lastWin32Error));
            }

            data = new byte[resultBlob.Length];

            Marshal.Copy(resultBlob.pbData, data, 0, resultBlob.Length);

        }
        catch (Exception e)
        {
            throw new Exception("The operating system was unable to decrypt this data.", e);
        }
        finally
        {
            if (resultBlob.pbData != IntPtr.Zero)
                Marshal.FreeHGlobal(resultBlob.pbData);

            if (encryptedDataBlob.pbData != IntPtr.Zero)
                Marshal.FreeHGlobal(encryptedDataBlob.pbData);

            if (entropyBlob.pbData != IntPtr.Zero)
                Marshal.FreeHGlobal(entropyBlob.pbData);
        }
        return data;
    }

    /// <summary>
    /// Initializes the @CRYPTPROTECT_PROMPTSTRUCT struct (structure).
    /// </summary>
    /// <param name="ps">The @CRYPTPROTECT_PROMPTSTRUCT struct (structure) to initialize.</param>
    private static void InitPROMPTSTRUCT(ref ProtectPromptStruct ps)
    {
        // The API checks cbSize, so it must stay the marshalled size of this struct.
        ps.cbSize = Marshal.SizeOf(typeof(ProtectPromptStruct));
        ps.dwPromptFlags = 0;
        ps.hwndApp = DPAPI_PROMPT_NONE;
        ps.szPrompt = null;
    }

    /// <summary>
    /// Initializes an instance of @DATA_BLOB from a byte array.
    /// </summary>
    /// <param name="data">The byte array to use to initialize the data blob.</param>
    /// <param name="dataBlob">The initialized data blob.</param>
    private static void CreateDataBlob(byte[] data, ref DataBlob dataBlob)
    {
        if (data == null)
            data = new Byte[0];

        // pbData is set before the copy, so the caller's finally block can free it even if copying
        // throws.
        dataBlob.pbData = Marshal.AllocHGlobal(data.Length);

        if (dataBlob.pbData == IntPtr.Zero)
            throw new Exception("Unable to allocate data buffer for DATA_BLOB.");

        dataBlob.Length = data.Length;

        // Copy from the source to the unmanaged memory.
        Marshal.Copy(data, 0, dataBlob.pbData, data.Length);
    }

    /// <summary>
    /// Field order must match the native DATA_BLOB, a byte count followed by a pointer. Reordering
    /// the fields breaks marshalling.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct DataBlob
    {
        public int Length;
        public IntPtr pbData;
    }
    /// <summary>
    /// Mirrors CRYPTPROTECT_PROMPTSTRUCT; CharSet.Unicode marshals szPrompt as a UTF-16 string
    /// pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct ProtectPromptStruct
    {
        public int cbSize;
        public int dwPromptFlags;
        public IntPtr hwndApp;
        public String szPrompt;
    }

    #region DllImport

    [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    private static extern bool CryptProtectData(
            ref DataBlob pDataIn,
            String szDataDescr,
            ref DataBlob pOptionalEntropy,
            IntPtr pvReserved,
            ref ProtectPromptStruct pPromptStruct,
            int dwFlags,
            ref DataBlob pDataOut
         );

    [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    private static extern bool CryptUnprotectData(
            ref DataBlob pDataIn,
            ref String szDataDescr,
            ref DataBlob pOptionalEntropy,
            IntPtr pvReserved,
            ref ProtectPromptStruct pPromptStruct,
            int dwFlags,
            ref DataBlob pDataOut
         );
    #endregion

    /// <summary>
    /// The scope of the data protection.
    /// </summary>
    public enum ProtectionScope
    {
        CurrentUser = 1,

        LocalMachine = 2
    }
}
