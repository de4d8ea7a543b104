/*
 * Stand-in for checktdt.dll, the hardware vendor's TDT library that reports the PC's anti-theft
 * state. There is no such hardware here, so each call reports what the tester sets in the
 * process's environment, read afresh at every call:
 *   CHECKTDT_STATUS          the CHKTDT_ status GetTdtAvailabilityEx returns (unset: 0, failure)
 *   CHECKTDT_CLIENT_VERSION  the TDT client version it writes (unset: 0, unknown)
 *   CHECKTDT_FW_VERSION      the firmware version it writes, "major.minor.hotfix.build"
 *   CHECKTDT_VERSION         this library's version for GetCheckTdtVersion, "major.minor.subminor.build"
 *   CHECKTDT_ISVID           the ISV id GetTdtIsvId writes (unset: the call fails)
 * Built with gcc as libchecktdt.so by checktdt.targets; built for Windows it is checktdt.dll.
 */
#include <stdio.h>
#include <stdlib.h>

#ifdef _WIN32
#define CHECKTDT_API __declspec(dllexport)
#define CHECKTDT_CALL __cdecl
#else
#define CHECKTDT_API __attribute__((visibility("default")))
#define CHECKTDT_CALL
#endif

typedef struct { short Major, Minor, Hotfix, Build; } FW_VERSION;
typedef struct { unsigned char major, minor, subminor, build; } TDT_Version_t;

static int read_int(const char *name, int fallback)
{
    const char *value = getenv(name);
    return value && *value ? atoi(value) : fallback;
}

static void read_version(const char *name, int parts[4])
{
    const char *value = getenv(name);
    parts[0] = parts[1] = parts[2] = parts[3] = 0;
    if (value)
        sscanf(value, "%d.%d.%d.%d", &parts[0], &parts[1], &parts[2], &parts[3]);
}

CHECKTDT_API int CHECKTDT_CALL GetTdtAvailabilityEx(int *clientVersion, FW_VERSION *fw)
{
    int parts[4];
    if (clientVersion)
        *clientVersion = read_int("CHECKTDT_CLIENT_VERSION", 0);
    if (fw)
    {
        read_version("CHECKTDT_FW_VERSION", parts);
        fw->Major = (short)parts[0];
        fw->Minor = (short)parts[1];
        fw->Hotfix = (short)parts[2];
        fw->Build = (short)parts[3];
    }
    return read_int("CHECKTDT_STATUS", 0);
}

CHECKTDT_API int CHECKTDT_CALL GetCheckTdtVersion(TDT_Version_t *version)
{
    int parts[4];
    if (!version)
        return 1;
    read_version("CHECKTDT_VERSION", parts);
    version->major = (unsigned char)parts[0];
    version->minor = (unsigned char)parts[1];
    version->subminor = (unsigned char)parts[2];
    version->build = (unsigned char)parts[3];
    return 0;
}

CHECKTDT_API int CHECKTDT_CALL GetTdtIsvId(unsigned int *isvId)
{
    const char *value = getenv("CHECKTDT_ISVID");
    if (!isvId || !value || !*value)
        return 1;
    *isvId = (unsigned int)strtoul(value, NULL, 10);
    return 0;
}
