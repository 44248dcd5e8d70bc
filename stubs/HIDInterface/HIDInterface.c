/*
 * Stand-in for HIDInterface.dll, the controller's 32-bit driver DLL, which is not part of this
 * project. It behaves as one connected controller whose macro memory lives in this process:
 * the ten entry points that CalnoRel's HIDInterfaceWrapper.cs imports, under the same export
 * names (see HIDInterface.def), stdcall, with one-byte bool results as the wrapper marshals them.
 * Build it with build.sh and put HIDInterface.dll beside CalnoRel.exe.
 */
#include <stdbool.h>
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

bool __stdcall GetHIDDevice(char *deviceId)
{
    strcpy(deviceId, "\\\\?\\hid#vid_0000&pid_0000#stand-in#{4d1e55b2-f16f-11cf-88cb-001111000030}");
    return true;
}

bool __stdcall GetBootVersion(char *version)
{
    strcpy(version, "1.0");
    return true;
}

int __stdcall fnHIDInterface(void)
{
    return 0;
}

int __stdcall GetDLLVersion(char *version)
{
    strcpy(version, "1.0");
    return true;
}

/* Reads *size bytes from *address into macro and reports how many in *outSize. */
bool __stdcall GetMacro(uint32_t *address, uint32_t *size, uint8_t *macro, uint32_t *outSize)
{
    PrepareMemory();
    if (!InRange(*address, *size))
        return false;
    memcpy(macro, memory + *address, *size);
    *outSize = *size;
    return true;
}

/* Stores *size bytes of macro at *address. A write at address 0 is a whole library image (as
   CalnoRel's Export writes it): it replaces the memory, so all that follows it reads empty. */
bool __stdcall SetMacro(int32_t *size, uint8_t *macro, uint32_t *address)
{
    PrepareMemory();
    if (*size < 0 || !InRange(*address, (uint32_t)*size))
        return false;
    memcpy(memory + *address, macro, (size_t)*size);
    if (*address == 0)
        memset(memory + *size, 0xFF, MEMORY_SIZE - (uint32_t)*size);
    return true;
}

bool __stdcall GetLock(void)
{
    return true;
}

bool __stdcall UnLock(uint32_t lockKey)
{
    (void)lockKey;
    return true;
}

bool __stdcall SetStatus(bool status)
{
    (void)status;
    return true;
}

/* "1111" is the first hardware ID that MainWindow.HardwareIDs knows. */
bool __stdcall GetHardWareID(char *hardwareId)
{
    strcpy(hardwareId, "1111");
    return true;
}
