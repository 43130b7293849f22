using System;
using System.Runtime.InteropServices;
using System.IO;
using Evviria.PDF.Annotations;

namespace Evviria.PDF
{


    /// <summary>
    /// A generic interface to handle a digital signature.
    /// </summary>
    /// <remarks>
    /// This class is a core class. It provides methods and properties to operate Signature.
    /// Please refer to the samples on how to use it.
    /// </remarks>
    public sealed partial class Signature
    {
        /// <summary>
        /// Verify current signature.
        /// </summary>
        /// <param name="pause">A pause interface.</param>
        /// <returns>True if current signature is valid, false if the signature is invalid or error occurred.</returns>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include
        /// invalid parameter, OOM, unsupported, etc.</exception>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Verify(Pause pause)
        {
            return VerifyImp(pause);
        }

        /// <summary>
        /// Sign current signature and save to a stream.
        /// </summary>
        /// <param name="savefileStream">A stream which the signed file will save to.</param>
        /// <param name="pause">A pause interface.</param>
        /// <returns>True if sign successfully, otherwise false.</returns>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include
        /// invalid parameter, OOM, unsupported, expired license, already signed, document is protected under certificate model, etc.</exception>
        /// <remarks>
        /// This function modifies the document and may break other containing signatures. It is useful for 
        /// adding a first signature to the document.
        /// </remarks>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Sign(Stream savefileStream, Pause pause)
        {
            // Calling with all-zero arguments probes the native entry point. Only an
            // invalid-parameter result counts as usable; any other code, including success, ends
            // the call with that code recorded.
            int ret = NativeMethods.FSPDF_Signature_StartSign(null, null, null);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            if ((int)ErrorCode.Param != ret)
            {
                return false;
            }
            // The probe does not use this object's handle, so a zero handle is checked separately
            // and reported as an invalid handle.
            if (0 == m_pSignature)
            {
                NativeMethods.gRet = ErrorCode.InvaildHandle;
                return false;
            }
            ret = SignImp(savefileStream, pause);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            return ((int)ErrorCode.Success == ret ? true : false);
        }

        /// <summary>
        /// Clear the existing signature value bytes.
        /// </summary>
        /// <remarks>
        /// You can call this function before the signature signing using your own algorithm.
        /// </remarks>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include
        /// OOM, unsupported, document is protected under certificate model, etc.</exception>
        public unsafe void ClearData()
        {
            // A null handle is passed on purpose. Any result other than invalid parameter means
            // the call is not available, and that code stays as the error.
            int ret = NativeMethods.FSPDF_Signature_ClearData(null);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            if ((int)ErrorCode.Param != ret) {
                return;
            }
            if (0 == m_pSignature)
            {
                NativeMethods.gRet = ErrorCode.InvaildHandle;
                return;
            }
            // Native data is cleared first; the value is re-initialised only after that succeeds.
            ret = NativeMethods.FSPDF_Signature_ClearData((_FSPDF_SIGNATURE*)m_pSignature);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            if ((int)ErrorCode.Success != ret) {
                return;
            }
            // The return code of InitValue is not recorded, so the error code still shows the
            // clear result.
            NativeMethods.FSPDF_Signature_InitValue((_FSPDF_SIGNATURE*)m_pSignature);
        }

        /// <summary>
        /// Get the preferred filter.
        /// </summary>
        /// <returns>The preferred filter string. Empty if error occurs.</returns>
        /// <remarks>
        /// Every signature needs an entry describing the default filter used to handle/verify the signature.
        /// </remarks>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include 
        /// OOM, unsupported, etc.</exception>
        public String GetPreferredFilter()
        {
            // All string getters read by key through the shared helper, using the SigString
            // numbering that the native side expects.
            return NativeMethods.Util_GetStringfromGSDK(m_pSignature, (int)SigString.Filter);
        }

        /// <summary>
        /// Get the preferred sub-filter.
        /// </summary>
        /// <returns>The preferred sub-filter string. Empty if error occurs.</returns>
        /// <remarks>
        /// This entry describes the encoding of the digital signature.
        /// </remarks>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include 
        /// OOM, unsupported, etc.</exception>
        public String GetPreferredSubFilter()
        {
            return NativeMethods.Util_GetStringfromGSDK(m_pSignature, (int)SigString.SubFilter);
        }

        /// <summary>
        /// Set the preferred filter.
        /// </summary>
        /// <param name="filter">The preferred filter to be set.</param>
        /// <remarks>
        /// Please refer to <see cref="Evviria.PDF.Signature.GetPreferredFilter"/> for more reference.
        /// </remarks>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include 
        /// invalid parameter, OOM, unsupported, document is protected under certificate model, etc.</exception>
        public unsafe void SetPreferredFilter(String filter)
        {
            // Every string setter uses the same pattern: a probe with null arguments must return
            // invalid parameter before the real write happens.
            int ret = NativeMethods.FSPDF_Signature_SetFilter(null, null);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            // No zero-handle check is made here, unlike SetAnnotFlags; a zero m_pSignature is
            // passed to the helper unchanged.
            if ((int)ErrorCode.Param == ret)
            {
                NativeMethods.Util_SetString2GSDK(m_pSignature, (int)SigString.Filter, filter);
            }
        }

        /// <summary>
        /// Set the preferred sub-filter.
        /// </summary>
        /// <param name="subfilter">The preferred sub-filter to be set.</param>
        /// <remarks>
        /// Please refer to <see cref="Evviria.PDF.Signature.GetPreferredSubFilter"/> for more reference.
        /// </remarks>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include 
        /// invalid parameter, OOM, unsupported, document is protected under certificate model, etc.</exception>
        public unsafe void SetPreferredSubFilter(String subfilter)
        {
            int ret = NativeMethods.FSPDF_Signature_SetSubFilter(null, null);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            if ((int)ErrorCode.Param == ret)
            {
                NativeMethods.Util_SetString2GSDK(m_pSignature, (int)SigString.SubFilter, subfilter);
            }
        }

        /// <summary>
        /// Set the annotation flags.
        /// </summary>
        /// <param name="flags">Annotation flags of the widget signature, specified by <see cref="Evviria.PDF.Annotations.Flags"/>.</param>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include 
        /// invalid parameter, OOM, unsupported, document is protected under certificate model, etc.</exception>
        public unsafe void SetAnnotFlags(uint flags)
        {
            // The probe passes a zero handle and zero flags, and only an invalid-parameter reply
            // allows the call to go on.
            int ret = NativeMethods.FSPDF_Signature_SetFlags(null, 0u);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            if ((int)ErrorCode.Param != ret) {
                return;           
            }
            if (0 == m_pSignature)
            {
                NativeMethods.gRet = ErrorCode.InvaildHandle;
                return;
            }
            // The flags are passed unchanged; they are not checked against the Annotations.Flags
            // values.
            ret = NativeMethods.FSPDF_Signature_SetFlags((_FSPDF_SIGNATURE*)m_pSignature, flags);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
        }

        /// <summary>
        /// Get the name of the person or authority signing the document.
        /// </summary>
        /// <returns>The signer string. Empty if error occurs.</returns>
        /// <remarks>
        /// This entry may be used in the absence of an explicit / Name entry to determine the appearance of the field.
        /// </remarks>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include 
        /// OOM, unsupported, etc.</exception>
        public String GetSigner()
        {
            return NativeMethods.Util_GetStringfromGSDK(m_pSignature, (int)SigString.Signer);
        }

        /// <summary>
        /// Set the name of the person or authority signing the document.
        /// </summary>
        /// <param name="signer">A string of the signer to be set.</param>
        /// <remarks>
        /// Please refer to <see cref="Evviria.PDF.Signature.GetSigner"/> for more reference.
        /// </remarks>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include 
        /// invalid parameter, OOM, unsupported, document is protected under certificate model, etc.</exception>
        public unsafe void SetSigner(String signer)
        {
            // The write goes ahead only when the null-argument probe reports invalid parameter;
            // other codes are left as the error.
            int ret = NativeMethods.FSPDF_Signature_SetSigner(null, null);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            if ((int)ErrorCode.Param == ret)
            {
                NativeMethods.Util_SetString2GSDK(m_pSignature, (int)SigString.Signer, signer);
            }
        }

        /// <summary>
        /// Get the CPU host name or physical location of the signing.
        /// </summary>
        /// <returns>The location sting. Empty if error occurs.</returns>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include 
        /// OOM, unsupported, etc.</exception>
        public String GetLocation()
        {
            return NativeMethods.Util_GetStringfromGSDK(m_pSignature, (int)SigString.Location);
        }

        /// <summary>
        /// Set the CPU host name or physical location of the signing.
        /// </summary>
        /// <param name="location">A string of the location to be set.</param>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include 
        /// invalid parameter, OOM, unsupported, document is protected under certificate model, etc.</exception>
        public unsafe void SetLocation(String location)
        {
            // Same probe-then-write order as the other setters; a null location goes to the helper
            // as given.
            int ret = NativeMethods.FSPDF_Signature_SetLocation(null, null);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            if ((int)ErrorCode.Param == ret)
            {
                NativeMethods.Util_SetString2GSDK(m_pSignature, (int)SigString.Location, location);
            }
        }

        /// <summary>
        /// Get the reason for the signing, such as (I agree...).
        /// </summary>
        /// <returns>The reason string. Empty if error occurs.</returns>
        /// <remarks>
        /// Reason can be used by the processing software to give the signer a short list of predefined reasons to choose from.
        /// </remarks>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include 
        /// OOM, unsupported, etc.</exception>
        public String GetReason()
        {
            return NativeMethods.Util_GetStringfromGSDK(m_pSignature, (int)SigString.Reason);
        }

        /// <summary>
        /// Set the reason for the signing, such as (I agree...).
        /// </summary>
        /// <param name="reason">A string of the reason to be set.</param>
        /// <remarks>
        /// Please refer to <see cref="Evviria.PDF.Signature.GetReason"/> for more reference.
        /// </remarks>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include 
        /// invalid parameter, OOM, unsupported, document is protected under certificate model, etc.</exception>
        public unsafe void SetReason(String reason)
        {
            // The probe decides whether the reason is written; its result code stays recorded as
            // the error.
            int ret = NativeMethods.FSPDF_Signature_SetReason(null, null);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            if ((int)ErrorCode.Param == ret)
            {
                NativeMethods.Util_SetString2GSDK(m_pSignature, (int)SigString.Reason, reason);
            }
        }

        /// <summary>
        /// Get the signer's contact information.
        /// </summary>
        /// <returns>The contact information string. Empty if error occurs.</returns>
        /// <remarks>
        /// This entry may be used to provide information to enable someone to contact the signer.
        /// </remarks>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include 
        /// OOM, unsupported, etc.</exception>
        public String GetContactInfo()
        {
            return NativeMethods.Util_GetStringfromGSDK(m_pSignature, (int)SigString.ContactInfo);
        }

        /// <summary>
        /// Set the signer's contact information.
        /// </summary>
        /// <param name="contactInfo">A string of the contact information to be set.</param>
        /// <remarks>
        /// Please refer to <see cref="Evviria.PDF.Signature.GetContactInfo"/> for more reference.
        /// </remarks>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include 
        /// invalid parameter, OOM, unsupported, document is protected under certificate model, etc.</exception>
        public unsafe void SetContactInfo(String contactInfo)
        {
            // The contact info is written only after the probe returns invalid parameter.
            int ret = NativeMethods.FSPDF_Signature_SetContactInfo(null, null);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            if ((int)ErrorCode.Param == ret)
            {
                NativeMethods.Util_SetString2GSDK(m_pSignature, (int)SigString.ContactInfo, contactInfo);
            }
        }

        /// <summary>
        /// Get the distinguished name of the digital signature.
        /// </summary>
        /// <returns>The distinguished name string. Empty if error occurs.</returns>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include 
        /// OOM, unsupported, etc.</exception>
        public String GetDistinguishedName()
        {
            return NativeMethods.Util_GetStringfromGSDK(m_pSignature, (int)SigString.DN);
        }

        /// <summary>
        /// Set the distinguished name of the digital signature.
        /// </summary>
        /// <param name="dn">A string of the distinguished name to be set.</param>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include 
        /// invalid parameter, OOM, unsupported, document is protected under certificate model, etc.</exception>
        public unsafe void SetDistinguishedName(String dn)
        {
            // The probe with null arguments comes first; the distinguished name is written under
            // key 13.
            int ret = NativeMethods.FSPDF_Signature_SetDistinguishedName(null, null);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            if ((int)ErrorCode.Param == ret)
            {
                NativeMethods.Util_SetString2GSDK(m_pSignature, (int)SigString.DN, dn);
            }
        }

        /// <summary>
        /// Get the text to be shown in the signature appearance stream. If it is empty, will use built-in generation process.
        /// </summary>
        /// <returns>The text associated with the appearance of the signature. Empty if error occurs.</returns>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include 
        /// OOM, unsupported, etc.</exception>
        public String GetText()
        {
            return NativeMethods.Util_GetStringfromGSDK(m_pSignature, (int)SigString.Text);
        }

        /// <summary>
        /// Set the text to be shown in the signature appearance stream. If it is empty, will use built-in generation process.
        /// </summary>
        /// <param name="text">A string of the text to be set.</param>
        /// <exception cref="Evviria.Common.Exception">Error code and message for the SDK exception. The possible error codes include 
        /// invalid parameter, OOM, unsupported, document is protected under certificate model, etc.</exception>
        public unsafe void SetText(String text)
        {
            // The text is written under key 14 only after the probe succeeds with invalid
            // parameter.
            int ret = NativeMethods.FSPDF_Signature_SetText(null, null);
            NativeMethods.Util_SetErrorCodeFromGSDK(ret);
            if ((int)ErrorCode.Param == ret)
            {
                NativeMethods.Util_SetString2GSDK(m_pSignature, (int)SigString.Text, text);
            }
        }

        // Keys of the signature string entries.
        private enum SigString
        {
            Filter = 7,
            SubFilter = 8,
            Signer = 9,
            Location = 10,
            Reason = 11,
            ContactInfo = 12,
            DN = 13,
            Text = 14,
        }

        private long m_pSignature;

        /// <summary>
        /// Get or set the unmanaged pointer of the current object.
        /// <para>This pointer is readable and writable.</para>
        /// </summary>
        /// <value>The unmanaged pointer of the current object or 0 means fail to get/set, otherwise means succeed.</value>
        public long pointer
        {
            get { return m_pSignature; }
            set { m_pSignature = value; }
        }
    }
}
