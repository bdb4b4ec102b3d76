/* Stand-in for the camera's conversion library QHY8DLL.dll, which this machine cannot have:
   the merge step of 4x4 binning, which adds horizontal pixel pairs of a 2x-binned readout. */
#include <stddef.h>
#include <stdint.h>

/* In place, for each of y rows of 2x pixels (high byte first): output pixel k is the sum of
   input pixels 2k and 2k+1 shifted right by PixShift and capped at 65535, low byte first;
   output rows follow each other x pixels apart. */
void ConvertQHY8DataBIN22(uint8_t *ImgData, int x, int y, unsigned int PixShift)
{
    int row, k;
    for (row = 0; row < y; row++) {
        for (k = 0; k < x; k++) {
            const uint8_t *in = ImgData + ((size_t)row * 2 * x + 2 * k) * 2;
            uint8_t *out = ImgData + ((size_t)row * x + k) * 2;
            uint32_t sum = ((uint32_t)(in[0] << 8 | in[1]) + (uint32_t)(in[2] << 8 | in[3])) >> PixShift;
            if (sum > 65535)
                sum = 65535;
            out[0] = sum & 0xFF;
            out[1] = sum >> 8;
        }
    }
}
