/* Stands in for LeicaConnect, the native library that joins a Leica DISTO laser meter over Bluetooth (a device: plain). */
/* The meter is there when LEICA_DISTO names its reading, "DISTANCE [INCLINATION]" in metres and degrees. Once connected
   it sends the reading as it measures, then again as its "=" key confirms it, each once the app has taken the last. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

static int instance, connected, sent, hasInclination, distanceChanged, inclinationChanged;
static double distance, inclination;
static char logs[4096];

static void Log(const char *line)
{
    if (strlen(logs) + strlen(line) + 2 < sizeof logs)
    {
        strcat(logs, line);
        strcat(logs, "\n");
    }
}

/* A string as [return: MarshalAs(UnmanagedType.LPWStr)] takes it: UTF-16, in memory the runtime frees (free). */
static uint16_t *Utf16(const char *text)
{
    size_t n = strlen(text);
    uint16_t *s = malloc((n + 1) * sizeof *s);
    for (size_t i = 0; i <= n; i++)
        s[i] = (unsigned char)text[i];
    return s;
}

static void Send(void)
{
    char line[100];
    sent++;
    distanceChanged = 1;
    inclinationChanged = hasInclination;
    snprintf(line, sizeof line, "Reading %d: %g m, %g deg", sent, distance, inclination);
    Log(line);
}

int GetVersionNumber(void) { return 1; }

void CreateNativeObject(void) { instance = 1; }

void DestroyNativeObject(void) { instance = connected = 0; }

double GetDistanceFromDisto(void) { return sent > 0 ? distance : 0; }

double GetInclinationFromDisto(void) { return sent > 0 ? inclination : 0; }

int ConnectToBTandDisto(void)
{
    const char *setting = getenv("LEICA_DISTO");
    int read = instance && setting != NULL ? sscanf(setting, "%lf %lf", &distance, &inclination) : 0;
    connected = read >= 1;
    hasInclination = read == 2;
    if (!hasInclination)
        inclination = 0;
    sent = distanceChanged = inclinationChanged = 0;
    Log(connected ? "Connected to the DISTO" : "No DISTO found");
    if (connected)
        Send();
    return connected;
}

int IsLeicaInstanceExisting(void) { return instance; }

int IsDistoConnected(void) { return connected; }

int GetIsDistanceChanged(void) { return distanceChanged; }

/* The app takes the reading by clearing the flag; the first then comes again, as the "=" key sends it. */
void SetIsDistanceChanged(int isDistanceChanged)
{
    distanceChanged = isDistanceChanged;
    if (!isDistanceChanged && connected && sent == 1)
        Send();
}

int GetIsInclinationChanged(void) { return inclinationChanged; }

void SetIsInclinationChanged(int isInclinationChanged) { inclinationChanged = isInclinationChanged; }

int IsDistoStillConnected(void) { return connected; }

uint16_t *GetDistoName(void) { return Utf16(connected ? "DISTO" : ""); }

uint16_t *GetDeviceName(void)
{
    char name[256] = "";
    gethostname(name, sizeof name - 1);
    return Utf16(name);
}

uint16_t *GetLogs(void) { return Utf16(logs); }
