/* Stand-in for the camera's guide-port library bioCCDDLL.dll, which this machine cannot have:
   it reports each guide pulse (direction code and length) on standard error. */
#include <stdio.h>

void setBioCCDGuider_INT(const char *devname, unsigned char guideCommand, unsigned short guidePulse)
{
    fprintf(stderr, "%s: guide direction %u for %u ms\n", devname ? devname : "camera", guideCommand, guidePulse);
}
