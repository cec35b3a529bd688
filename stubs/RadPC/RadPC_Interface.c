/* Stand-in for the native board interface RadPC_Interface.dll (Columbus routers), for Linux/Mono.
 * Exports the three functions src/UseRadPCInterfaceNamespace/RadPCInterface.cs P/Invokes:
 * - rp_CommandGet(0xA000000F GET_STATIC_METRIC, in = uint 70 MOTHERBOARD_CLASS) writes the board class, taken from
 *   the environment variable RADPC_BOARD_CLASS (default 71 = Columbus 700; 72 = 300, 78 = 500);
 * - rp_CommandSet(0xA0000019 DEDICATED_IO, in = {int pin, int state}) sets BOOT0 (30) / NRST_NOT (31) low (40) or
 *   high (41); with RADPC_PINS set, it appends each setting to that file as a line "BOOT0 1", "NRST 0", ... (1 = high),
 *   from which the board's stand-in (stubs/RomLoader) learns of its resets;
 * - rp_GetRpiErrorString returns the error's name as a malloc'ed UTF-16 string (the marshaller frees it).
 * Built by src/DordaDex.csproj with gcc; DordaDex.dll.config maps RadPC_Interface.dll to it. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { RPI_ERROR_SUCCESS = 0, RPI_ERROR_BAD_PARAMETER = 4, RPI_ERROR_COMMAND_INVALID = 9,
       RPI_ERROR_COMMAND_GET_NOT_SUPPORTED = 10, RPI_ERROR_COMMAND_SET_NOT_SUPPORTED = 11,
       RPI_ERROR_COMMAND_BUFFER_INVALID = 12 };

#define RPI_CMD_DEDICATED_IO 0xA0000019u
#define RPI_CMD_SYSTEM_GET_STATIC_METRIC 0xA000000Fu
#define STATIC_METRIC_MOTHERBOARD_CLASS 70u

int rp_CommandGet(uint32_t cmd, void *in, uint32_t in_size, void *out, uint32_t out_size, uint32_t *returned, uint32_t cookie)
{
    *returned = 0;
    if (cmd == RPI_CMD_DEDICATED_IO)
        return RPI_ERROR_COMMAND_GET_NOT_SUPPORTED;
    if (cmd != RPI_CMD_SYSTEM_GET_STATIC_METRIC)
        return RPI_ERROR_COMMAND_INVALID;
    if (in == NULL || in_size < 4 || out == NULL || out_size < 4)
        return RPI_ERROR_COMMAND_BUFFER_INVALID;
    if (*(uint32_t *)in != STATIC_METRIC_MOTHERBOARD_CLASS)
        return RPI_ERROR_BAD_PARAMETER;
    const char *env = getenv("RADPC_BOARD_CLASS");
    *(uint32_t *)out = env && *env ? (uint32_t)strtoul(env, NULL, 10) : 71u;
    *returned = 4;
    return RPI_ERROR_SUCCESS;
}

int rp_CommandSet(uint32_t cmd, void *in, uint32_t in_size, void *out, uint32_t out_size, uint32_t *returned, uint32_t cookie)
{
    *returned = 0;
    if (cmd == RPI_CMD_SYSTEM_GET_STATIC_METRIC)
        return RPI_ERROR_COMMAND_SET_NOT_SUPPORTED;
    if (cmd != RPI_CMD_DEDICATED_IO)
        return RPI_ERROR_COMMAND_INVALID;
    if (in == NULL || in_size < 8)
        return RPI_ERROR_COMMAND_BUFFER_INVALID;
    int32_t pin = ((int32_t *)in)[0], state = ((int32_t *)in)[1];
    if (pin < 30 || pin > 31 || (state != 40 && state != 41))
        return RPI_ERROR_BAD_PARAMETER;
    const char *pins = getenv("RADPC_PINS");
    FILE *f = pins && *pins ? fopen(pins, "a") : NULL;
    if (f)
    {
        fprintf(f, "%s %d\n", pin == 30 ? "BOOT0" : "NRST", state == 41);
        fclose(f);
    }
    return RPI_ERROR_SUCCESS;
}

uint16_t *rp_GetRpiErrorString(int error)
{
    static const char *names[] = { "RPI_ERROR_SUCCESS", "RPI_ERROR_GENERAL", "RPI_ERROR_DEVICE_OPEN_FAILED",
        "RPI_ERROR_DEVICE_IOCTL_FAILED", "RPI_ERROR_BAD_PARAMETER", "RPI_ERROR_EEPROM_NOT_INFUSED",
        "RPI_ERROR_EEPROM_DATA_REVISION_UNSUFFICIENT", "RPI_ERROR_EEPROM_DATA_INVALID",
        "RPI_ERROR_SECURITY_COOKIE_INVALID", "RPI_ERROR_COMMAND_INVALID", "RPI_ERROR_COMMAND_GET_NOT_SUPPORTED",
        "RPI_ERROR_COMMAND_SET_NOT_SUPPORTED", "RPI_ERROR_COMMAND_BUFFER_INVALID" };
    const char *text = error >= 0 && error < (int)(sizeof names / sizeof *names) ? names[error] : "RPI_ERROR_GENERAL";
    size_t n = strlen(text);
    uint16_t *result = malloc((n + 1) * sizeof *result);
    for (size_t i = 0; i <= n; i++)
        result[i] = (uint16_t)text[i];
    return result;
}
