/* Stand-in for the phone's wgnismslib.dll: a WDP SMS "sent" is written as a device: line.
 * Returns 0 when sent. */
#include <stdint.h>
#include "device.h"

uint32_t SendWDPSMS(const uint16_t *senderAddress, uint32_t senderPort,
                    const uint16_t *receiverAddress, uint32_t receiverPort, const uint16_t *textMessage)
{
    char sender[256], receiver[256], text[1024];
    device_utf8(senderAddress, sender, sizeof sender);
    device_utf8(receiverAddress, receiver, sizeof receiver);
    device_utf8(textMessage, text, sizeof text);
    device_action("sms wdp from=%s:%u to=%s:%u body=%s", sender, senderPort, receiver, receiverPort, text);
    return 0;
}
