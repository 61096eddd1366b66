/*
 * Stand-in for AIO.dll, the board maker's port and SMBus driver, and for the board behind it.
 * It keeps one board as plain register memory, just enough for clDIO's and clWDT's own
 * detection and register code to run:
 *   - a Super I/O chip at index/data ports 0x2E/0x2F (chip ID from the environment variable
 *     AIO_SIO_CHIP, hex, default 1010; vendor ID 0x1934); nothing answers at 0x4E/0x4F;
 *   - SMBus slaves of 256 byte registers each: an F75111 at 0x6E and an F75113 at 0x9C;
 *   - an IT8528E EC at ports 0x62 (data) and 0x66 (command/status);
 *   - a loopback plug: each GPIO input register reads its group's output register.
 * Built by gcc into libAIO.so (stubs/AIO/AIO.targets), which Mono loads for DllImport("AIO.dll").
 */
#include <stdlib.h>

#define SIO_INDEX 0x2E
#define SIO_DATA 0x2F
#define EC_DATA 0x62
#define EC_COMMAND 0x66
#define EC_OBF 0x01

static int sio_keys;            /* 0x87 written in a row to the index port */
static int sio_config;          /* in configuration mode */
static int sio_register;        /* register selected through the index port */
static unsigned char sio_global[0x30];
static unsigned char sio_device[256][256]; /* registers 0x30 and up, per logical device */

static unsigned char smb[256][256] = {
    [0x6E] = { [0x5A] = 0x03, [0x5B] = 0x00 }, /* F75111 */
    [0x9C] = { [0x5A] = 0x10, [0x5B] = 0x11 }, /* F75113 */
};

static int ec_command;          /* command waiting for its data bytes */
static int ec_bytes;            /* data bytes taken for it */
static int ec_status;
static unsigned char ec_reply;
static unsigned char ec_gpio_output, ec_gpio_direction, ec_wdt_count;

int AIO_Open(void)
{
    return 1;
}

static int sio_chip_id(void)
{
    const char *chip = getenv("AIO_SIO_CHIP");
    return chip != NULL && *chip != '\0' ? (int)strtol(chip, NULL, 16) : 0x1010;
}

static int sio_read(void)
{
    int ldn = sio_global[0x07];

    switch (sio_register)
    {
    case 0x20: return (sio_chip_id() >> 8) & 0xFF;
    case 0x21: return sio_chip_id() & 0xFF;
    case 0x23: return 0x19;
    case 0x24: return 0x34;
    }
    if (sio_register < 0x30)
        return sio_global[sio_register];
    /* GPIO device: the input register of each group reads that group's output register */
    if (ldn == 0x06 && (sio_register == 0xF2 || sio_register == 0xC2 || sio_register == 0xA2 ||
                        sio_register == 0x92 || sio_register == 0x82 || sio_register == 0x8A))
        return sio_device[ldn][sio_register - 1];
    return sio_device[ldn][sio_register];
}

static void sio_write(int data)
{
    if (sio_register < 0x30)
        sio_global[sio_register] = (unsigned char)data;
    else
        sio_device[sio_global[0x07]][sio_register] = (unsigned char)data;
}

static void sio_index_write(int data)
{
    if (!sio_config)
    {
        sio_keys = data == 0x87 ? sio_keys + 1 : 0;
        if (sio_keys == 2)
        {
            sio_config = 1;
            sio_keys = 0;
        }
    }
    else if (data == 0xAA)
        sio_config = 0;
    else
        sio_register = data;
}

static void ec_command_write(int command)
{
    ec_command = command;
    ec_bytes = 0;
    if (command == 0xEC)
    {
        ec_reply = ec_gpio_output;
        ec_status |= EC_OBF;
    }
    else if (command == 0xBB)
        ec_wdt_count = 0;
}

static void ec_data_write(int data)
{
    if (ec_command == 0xEA && ec_bytes == 0)
        ec_gpio_output = (unsigned char)data;
    else if (ec_command == 0xEB && ec_bytes == 0)
        ec_gpio_direction = (unsigned char)data;
    else if (ec_command == 0xBA && ec_bytes == 0)
        ec_wdt_count = (unsigned char)data;
    ec_bytes++;
}

int GetPortVal(int port)
{
    if (port == SIO_DATA)
        return sio_config ? sio_read() : 0xFF;
    if (port == EC_COMMAND)
        return ec_status;
    if (port == EC_DATA)
    {
        ec_status &= ~EC_OBF;
        return ec_reply;
    }
    return 0xFF;
}

int SetPortVal(int port, int data)
{
    data &= 0xFF;
    if (port == SIO_INDEX)
        sio_index_write(data);
    else if (port == SIO_DATA && sio_config)
        sio_write(data);
    else if (port == EC_COMMAND)
        ec_command_write(data);
    else if (port == EC_DATA)
        ec_data_write(data);
    return 1;
}

int rsmbba(void)
{
    return 0xF040;
}

void SMB_BaseAddress(int address)
{
    (void)address;
}

unsigned char SMB_ReadB(int slave, int index)
{
    slave &= 0xFF;
    index &= 0xFF;
    /* input registers of the GPIO groups, and the TCA6408A's input port 0x00 */
    if (index == 0x12 || index == 0x22 || index == 0x32 || index == 0x42)
        return smb[slave][index - 1];
    if (index == 0x00)
        return smb[slave][0x01];
    return smb[slave][index];
}

void SMB_WriteB(int slave, int index, int data)
{
    smb[slave & 0xFF][index & 0xFF] = (unsigned char)data;
}
