/*
 * Stand-in for HIDInterface.dll, the controller's 32-bit driver DLL, which is not part of this
 * project. It behaves as one connected controller whose macro memory lives in this process:
 * the ten entry points that CalnoRel's HIDInterfaceWrapper.cs imports, under the same export
 * names (see HIDInterface.def), stdcall, with BOOL (int) results as the wrapper marshals bool.
 * Build it with build.sh and put HIDInterface.dll beside CalnoRel.exe.
 */
#include <stdint.h>
#include <string.h>
#include <windows.h>

#define MEMORY_SIZE (4u * 1024u * 1024u)

static uint8_t memory[MEMORY_SIZE];
static int memoryReady;

/* An empty controller reads 0xFF everywhere. */
static void PrepareMemory(void)
{
    if (!memoryReady)
    {
        memset(memory, 0xFF, sizeof(memory));
        memoryReady = 1;
    }
}

static int InRange(uint32_t address, uint32_t size)
{
    return address <= MEMORY_SIZE && size <= MEMORY_SIZE - address;
}

BOOL __stdcall GetHIDDevice(char *deviceId)
{
    strcpy(deviceId, "\\\\?\\hid#vid_0000&pid_0000#stand-in#{4d1e55b2-f16f-11cf-88cb-001111000030}");
    return TRUE;
}

BOOL __stdcall GetBootVersion(char *version)
{
    strcpy(version, "1.0");
    return TRUE;
}

int __stdcall fnHIDInterface(void)
{
    return 0;
}

int __stdcall GetDLLVersion(char *version)
{
    strcpy(version, "1.0");
    return TRUE;
}

/* Reads *size bytes from *address into macro and reports how many in *outSize. */
BOOL __stdcall GetMacro(uint32_t *address, uint32_t *size, uint8_t *macro, uint32_t *outSize)
{
    PrepareMemory();
    if (!InRange(*address, *size))
        return FALSE;
    memcpy(macro, memory + *address, *size);
    *outSize = *size;
    return TRUE;
}

/* Stores *size bytes of macro at *address. A write at address 0 is a whole library image (as
   CalnoRel's Export writes it): it replaces the memory, so all that follows it reads empty. */
BOOL __stdcall SetMacro(int32_t *size, uint8_t *macro, uint32_t *address)
{
    PrepareMemory();
    if (*size < 0 || !InRange(*address, (uint32_t)*size))
        return FALSE;
    memcpy(memory + *address, macro, (size_t)*size);
    if (*address == 0)
        memset(memory + *size, 0xFF, MEMORY_SIZE - (uint32_t)*size);
    return TRUE;
}

BOOL __stdcall GetLock(void)
{
    return TRUE;
}

BOOL __stdcall UnLock(uint32_t lockKey)
{
    (void)lockKey;
    return TRUE;
}

BOOL __stdcall SetStatus(BOOL status)
{
    (void)status;
    return TRUE;
}

/* "1111" is the first hardware ID that MainWindow.HardwareIDs knows. */
BOOL __stdcall GetHardWareID(char *hardwareId)
{
    strcpy(hardwareId, "1111");
    return TRUE;
}
