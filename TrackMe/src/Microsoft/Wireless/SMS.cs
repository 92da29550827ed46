/*
 * Sends one text message through the Windows Mobile SMS API in sms.dll. SendMessage opens a
 * send-only handle for the text SMS protocol, builds the destination address in a pinned buffer,
 * submits the UTF-16 message body and closes the handle in a finally block, so it is released even
 * when sending throws.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Wireless
{
	public class SMS
	{
		private enum SMS_DATA_ENCODING
		{
			SMSDE_OPTIMAL,
			SMSDE_GSM,
			SMSDE_UCS2
		};

		private enum PROVIDER_SPECIFIC_REPLACE_OPTION
		{
			PSRO_NONE,
			PSRO_REPLACE_TYPE1,
			PSRO_REPLACE_TYPE2,
			PSRO_REPLACE_TYPE3,
			PSRO_REPLACE_TYPE4,
			PSRO_REPLACE_TYPE5,
			PSRO_REPLACE_TYPE6,
			PSRO_REPLACE_TYPE7,
			PSRO_RETURN_CALL,
			PSRO_DEPERSONALIZATION
		}

		private enum PROVIDER_SPECIFIC_MESSAGE_CLASS
		{
			PS_MESSAGE_CLASS0,
			PS_MESSAGE_CLASS1,
			PS_MESSAGE_CLASS2,
			PS_MESSAGE_CLASS3
		}

		#region Externals

		[DllImport("sms.dll")]
		extern private static IntPtr SmsOpen(
			string ptsMessageProtocol,
			IntPtr dwMessageModes,
			ref IntPtr psmshHandle,
			IntPtr phMessageAvailableEvent); //PHANDLE

		[DllImport("sms.dll")]
		extern private static IntPtr SmsSendMessage(
			IntPtr smshHandle,
			IntPtr psmsaSMSCAddress,
			IntPtr psmsaDestinationAddress,
			IntPtr pstValidityPeriod, //pointer to SYSTEMTIME structure
			byte[] pbData,
			IntPtr dwDataSize,
			byte[] pbProviderSpecificData,
			IntPtr dwProviderSpecificDataSize,
			SMS_DATA_ENCODING smsdeDataEncoding,
			IntPtr dwOptions,
			IntPtr psmsmidMessageID);

		[DllImport("sms.dll")]
		extern private static IntPtr SmsClose(IntPtr smshHandle);

		private static string SMS_MSGTYPE_TEXT = "Microsoft Text SMS Protocol";
		private static long SMS_MODE_SEND = 0x00000002;
		private static long SMS_OPTION_DELIVERY_NONE = 0x00000000;

		#endregion

		unsafe public static void SendMessage(string sPhoneNumber, string sMessage)
		{
			IntPtr hHandle = IntPtr.Zero;

			try {
				IntPtr result = SmsOpen(
					SMS_MSGTYPE_TEXT,
					(IntPtr)SMS_MODE_SEND,
					ref hHandle,
					IntPtr.Zero);

				// The SMS calls return an HRESULT where zero means success, so any other value is
				// treated as failure.
				if (result != IntPtr.Zero) {
					throw new Exception("Could not open SMS.");
				}

				// Address buffer: a 4-byte address type followed by the number as UTF-16; the
				// array starts zeroed, so the type is 0 and the text is followed by zero bytes.
				byte[] bData = new byte[516];

				fixed (byte* pData = bData) {
					byte* ptr = pData;

					Marshal.WriteInt32((IntPtr)ptr, 0);
					ptr += 4;

					foreach (byte b in Encoding.Unicode.GetBytes(sPhoneNumber) ) {
						Marshal.WriteByte((IntPtr)ptr, b);
						ptr += 1;
					}

					// Provider-specific data is three zeroed 4-byte values, and no validity period
					// or message ID is requested.
					byte[] bProviderData = new byte[4 * 3];
					byte[] msg = Encoding.Unicode.GetBytes(sMessage);
					int msgLen = msg.Length;
					result = SmsSendMessage(
						hHandle,
						IntPtr.Zero,
						(IntPtr)pData,
						IntPtr.Zero,
						msg,
						(IntPtr)msgLen,
						bProviderData,
						(IntPtr)bProviderData.Length,
						SMS_DATA_ENCODING.SMSDE_OPTIMAL,
						(IntPtr)SMS_OPTION_DELIVERY_NONE,
						IntPtr.Zero);
						
					if (result != IntPtr.Zero) {
						throw new Exception("SMS send failed.");
					}
				}
			} finally {
				// SmsOpen may fail without setting the handle, so close is called only when one
				// was obtained.
				if (hHandle != IntPtr.Zero) {
					SmsClose(hHandle);
				}
			}
			
		}
	}
}
