/*
 * Stands in for IssO2O.dll, the native dongle and encryption library that
 * 001_DataConverterCore/src/Common/IssO2OApi.cs calls. No dongle is present here: every entry
 * point fails (non-zero or false return) and leaves its buffer empty, as the callers check for.
 * It never answers as if a dongle were there, and it encrypts or decrypts nothing.
 * Built by 001's project into libIssO2O.so; DataConverter.Core.dll.config maps IssO2O.dll to it.
 */
#include <string.h>

#define NO_DONGLE -1

static const char no_dongle_msg[] = "未检测到加密锁";

static void empty(char *buf, int size)
{
    if (buf && size > 0)
        buf[0] = '\0';
}

int InitPos(const char *productcode, const char *title, const char *server, const char *db,
            const char *uid, const char *pwd, int spid, const char *info)
{
    return NO_DONGLE;
}

int GetDongleInfo(const char *server, const char *db, char *info, int size)
{
    empty(info, size);
    return 0;
}

void pbEncrypt(const char *server, const char *db, char *sb) { empty(sb, 1); }
void pbDecrypt(const char *server, const char *db, char *sb) { empty(sb, 1); }
void pbNewEncrypt(const char *server, const char *db, char *sb) { empty(sb, 1); }
void pbNewDecrypt(const char *server, const char *db, char *sb) { empty(sb, 1); }

int desEncrypt(const char *server, const char *db, const char *src, char *buf, int size) { empty(buf, size); return 0; }
int desDecrypt(const char *server, const char *db, const char *src, char *buf, int size) { empty(buf, size); return 0; }
int desEnStr(const char *src, char *buf, int size) { empty(buf, size); return 0; }
int desDeStr(const char *src, char *buf, int size) { empty(buf, size); return 0; }

int of_2015encrypt(const char *server, const char *db, const char *src, char *buf, int size) { empty(buf, size); return NO_DONGLE; }
int of_2015decrypt(const char *server, const char *db, const char *src, char *buf, int size) { empty(buf, size); return NO_DONGLE; }
int of_2019encrypt(const char *server, const char *db, const char *src, char *buf, int size) { empty(buf, size); return NO_DONGLE; }
int of_2019decrypt(const char *server, const char *db, const char *src, char *buf, int size) { empty(buf, size); return NO_DONGLE; }
int of_2020encrypt(const char *server, const char *db, const char *src, char *buf, int size) { empty(buf, size); return NO_DONGLE; }
int of_2020decrypt(const char *server, const char *db, const char *src, char *buf, int size) { empty(buf, size); return NO_DONGLE; }
int of_2021encrypt(const char *server, const char *db, const char *src, char *buf, int size) { empty(buf, size); return NO_DONGLE; }
int of_2021decrypt(const char *server, const char *db, const char *src, char *buf, int size) { empty(buf, size); return NO_DONGLE; }
int of_encryptphoneno(const char *server, const char *db, const char *src, char *buf, int size) { empty(buf, size); return NO_DONGLE; }
int of_decryptphoneno(const char *server, const char *db, const char *src, char *buf, int size) { empty(buf, size); return NO_DONGLE; }

int of_amt_encrypt(const char *server, const char *db, double amt, char *buf, int size) { empty(buf, size); return NO_DONGLE; }
double of_amt_decrypt(const char *server, const char *db, const char *str) { return 0.0; }

int of_Hb9Decrypt(const char *server, const char *db, const char *data, char *buf, int size) { empty(buf, size); return 0; }
int of_data_encrypt(const char *server, const char *db, const char *no, const char *time, double amt, char *buf, int size) { empty(buf, size); return NO_DONGLE; }

/* The last error: the only text this library ever writes. */
void GetCloudDllErr(const char *server, const char *db, char *buf, int size)
{
    if (buf && size > 0) {
        strncpy(buf, no_dongle_msg, size - 1);
        buf[size - 1] = '\0';
    }
}
