/* Stands in for the Windows libraries src binds (user32.dll, Kernel32.dll, win32, dbghelp.dll): plain successes, no window, no removable drive. */
#define _GNU_SOURCE
#include <stdint.h>
#include <unistd.h>

#define DRIVE_FIXED 3

/* user32.dll */
void *GetActiveWindow(void) { return 0; }
int SetWindowFeedbackSetting(void *hwnd, int feedback, uint32_t dwFlags, uint32_t size, int *configuration) {
	(void)hwnd; (void)feedback; (void)dwFlags; (void)size; (void)configuration;
	return 1;
}

/* Kernel32.dll / kernel32.dll: every drive is a fixed drive without a volume name. */
uint32_t GetDriveTypeA(const char *rootPathName) { (void)rootPathName; return DRIVE_FIXED; }
int GetVolumeInformationA(const char *root, char *volumeName, uint32_t volumeNameSize, uint32_t *serial,
	uint32_t *maxComponentLength, uint32_t *fileSystemFlags, char *fileSystemName, uint32_t fileSystemNameSize) {
	(void)root;
	if (volumeName && volumeNameSize) volumeName[0] = 0;
	if (fileSystemName && fileSystemNameSize) fileSystemName[0] = 0;
	*serial = 0; *maxComponentLength = 255; *fileSystemFlags = 0;
	return 1;
}
void *SetUnhandledExceptionFilter(void *callback) { (void)callback; return 0; }
uint32_t GetCurrentThreadId(void) { return (uint32_t)gettid(); }

/* win32: no device serial, as there is no removable device. */
int getDeviceInfo(char *deviceInfo, int volume) { (void)volume; deviceInfo[0] = 0; return 0; }

/* dbghelp.dll */
int MiniDumpWriteDump(void *hProcess, uint32_t processId, void *hFile, uint32_t dumpType, void *expParam, void *userStreamParam, void *callbackParam) {
	(void)hProcess; (void)processId; (void)hFile; (void)dumpType; (void)expParam; (void)userStreamParam; (void)callbackParam;
	return 1;
}
