/* Stand-in for the camera and its control library QHYCAM.dll, which this machine cannot have.
   It keeps the registers the driver sends, times the exposure, and reads out a frame whose
   pixels are computed from their place on the sensor (readout column + readout row), so a test
   can tell where each pixel came from. The cooler is a plain model of a sensor at 25 C. */
#include <stdint.h>
#include <time.h>
#include <unistd.h>

typedef struct {
    const char *devname;
    uint8_t Gain, Offset;
    uint32_t Exptime;
    uint8_t HBIN, VBIN;
    uint16_t LineSize, VerticalSize, SKIP_TOP, SKIP_BOTTOM, LiveVideo_BeginLine, AnitInterlace;
    uint8_t MultiFieldBIN, AMPVOLTAGE, DownloadSpeed, TgateMode, ShortExposure, VSUB, CLAMP,
        TransferBIT, TopSkipNull;
    uint16_t TopSkipPix;
    uint8_t MechanicalShutterMode, DownloadCloseTEC, SDRAM_MAXSIZE;
    uint16_t ClockADJ;
    uint8_t Trig, MotorHeating, WindowHeater, ADCSEL;
} CCDREG;

#define AMBIENT 25.0
#define MAX_COOLING 40.0

static CCDREG regs;
static struct timespec exposureStart;
static volatile int exposureEnded;
static double sensorTemp = AMBIENT;

static double exposed_ms(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (now.tv_sec - exposureStart.tv_sec) * 1000.0 + (now.tv_nsec - exposureStart.tv_nsec) / 1e6;
}

static uint32_t frame_pixels(void)
{
    return regs.TopSkipPix + (uint32_t)regs.LineSize * regs.VerticalSize;
}

unsigned char openCamera(const char *devname)
{
    return 1;
}

unsigned char closeCamera(const char *devname)
{
    exposureEnded = 1;
    return 1;
}

void getCameraCode(const char *devname, unsigned char *buffer)
{
    buffer[0] = 0x23;
    buffer[1] = 5;
}

void sendRegisterQHYCCDOld(CCDREG reg, uint32_t P_Size, uint32_t *Total_P, uint32_t *PatchNumber)
{
    uint32_t bytes;
    regs = reg;
    regs.devname = 0; /* the caller's string does not outlive the call */
    bytes = frame_pixels() * 2;
    *Total_P = (bytes + P_Size - 1) / P_Size;
    *PatchNumber = *Total_P * P_Size - bytes;
}

void beginVideo(const char *devname)
{
    clock_gettime(CLOCK_MONOTONIC, &exposureStart);
    exposureEnded = 0;
}

void sendForceStop(const char *devname)
{
    exposureEnded = 1;
}

void sendAbortCapture(const char *devname)
{
    exposureEnded = 1;
}

/* Waits out the exposure, then writes TopSkipPix leading pixels (0) and VerticalSize rows of
   LineSize pixels, high byte first, one packet about every millisecond. */
unsigned char readUSB2B(const char *devname, uint32_t P_size, uint32_t Total_P, uint8_t *ImgData,
                        uint32_t *Posi)
{
    uint32_t pixels = frame_pixels(), n = 0, p;
    while (!exposureEnded && exposed_ms() < regs.Exptime)
        usleep(1000);
    for (p = 0; p < Total_P; p++) {
        for (; n < pixels && n * 2 < (p + 1) * P_size; n++) {
            uint32_t m = n - regs.TopSkipPix;
            uint16_t value = n < regs.TopSkipPix ? 0
                : (uint16_t)(m % regs.LineSize + m / regs.LineSize + regs.SKIP_TOP);
            ImgData[2 * n] = value >> 8;
            ImgData[2 * n + 1] = value & 0xFF;
        }
        *Posi = p + 1;
        usleep(1000);
    }
    return 1;
}

/* Moves the sensor at most 1 C toward the target, never below what maxPWM can hold (MAX_COOLING
   under ambient at 255), and reports the PWM that holds it there, at most maxPWM. */
void TempControl(const char *devname, double targetTemp, unsigned char maxPWM, double *currentTemp,
                 unsigned char *currentPWM)
{
    double coldest = AMBIENT - MAX_COOLING * maxPWM / 255;
    double goal = targetTemp < coldest ? coldest : targetTemp;
    if (goal < sensorTemp - 1)
        sensorTemp -= 1;
    else if (goal > sensorTemp + 1)
        sensorTemp += 1;
    else
        sensorTemp = goal;
    *currentTemp = sensorTemp;
    *currentPWM = sensorTemp >= AMBIENT ? 0 : (unsigned char)((AMBIENT - sensorTemp) / MAX_COOLING * 255 + 0.5);
    if (*currentPWM > maxPWM)
        *currentPWM = maxPWM;
}
