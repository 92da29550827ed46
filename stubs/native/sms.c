/*
 * Stand-in for sms.dll, the Windows Mobile SMS radio API (SmsOpen, SmsSendMessage, SmsClose).
 * Nothing is sent: each message is appended to an outbox file instead, named by the
 * environment variable SMS_OUTBOX (default "sms_outbox.txt" in the current directory).
 * One record per message, both parts as UTF-8:
 *
 *   To: <destination number>\n
 *   <message text>\n
 *   ----\n
 *
 * Every call returns 0 (S_OK), as the radio does when a message is accepted.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

/* Appends the UTF-16LE text in s (n code units, or up to a zero unit if n < 0) as UTF-8. */
static void put_utf16(FILE *f, const unsigned char *s, long n)
{
	long i;
	uint32_t c, c2;

	for (i = 0; n < 0 || i < n; i++) {
		c = s[2 * i] | (s[2 * i + 1] << 8);
		if (n < 0 && c == 0)
			break;
		if (c >= 0xd800 && c < 0xdc00 && (n < 0 || i + 1 < n)) {
			c2 = s[2 * i + 2] | (s[2 * i + 3] << 8);
			if (c2 >= 0xdc00 && c2 < 0xe000) {
				c = 0x10000 + ((c - 0xd800) << 10) + (c2 - 0xdc00);
				i++;
			}
		}
		if (c < 0x80) {
			fputc(c, f);
		} else if (c < 0x800) {
			fputc(0xc0 | (c >> 6), f);
			fputc(0x80 | (c & 0x3f), f);
		} else if (c < 0x10000) {
			fputc(0xe0 | (c >> 12), f);
			fputc(0x80 | ((c >> 6) & 0x3f), f);
			fputc(0x80 | (c & 0x3f), f);
		} else {
			fputc(0xf0 | (c >> 18), f);
			fputc(0x80 | ((c >> 12) & 0x3f), f);
			fputc(0x80 | ((c >> 6) & 0x3f), f);
			fputc(0x80 | (c & 0x3f), f);
		}
	}
}

intptr_t SmsOpen(const char *protocol, intptr_t modes, intptr_t *handle, intptr_t event)
{
	(void)protocol; (void)modes; (void)event;
	if (handle)
		*handle = 1;
	return 0;
}

intptr_t SmsSendMessage(intptr_t handle, intptr_t smsc, const unsigned char *dest,
			intptr_t validity, const unsigned char *data, intptr_t size,
			const unsigned char *provider, intptr_t provider_size,
			int encoding, intptr_t options, intptr_t message_id)
{
	const char *path = getenv("SMS_OUTBOX");
	FILE *f;

	(void)handle; (void)smsc; (void)validity; (void)provider;
	(void)provider_size; (void)encoding; (void)options; (void)message_id;

	if (!path || !*path)
		path = "sms_outbox.txt";
	f = fopen(path, "a");
	if (!f)
		return 0;
	fputs("To: ", f);
	if (dest)
		put_utf16(f, dest + 4, -1);	/* skip the 4-byte address type */
	fputc('\n', f);
	if (data && size > 0)
		put_utf16(f, data, size / 2);
	fputs("\n----\n", f);
	fclose(f);
	return 0;
}

intptr_t SmsClose(intptr_t handle)
{
	(void)handle;
	return 0;
}
