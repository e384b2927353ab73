/*
 * Stand-in for the native ZigBee framing library "ZBFraming.dll" that 009's ZigbeeFrame
 * (009_RenraraWirelessZigbee/src/ZigbeeFramer.cs) calls through DllImport, built here as libZBFraming.so.
 * Written from its callers and from the structures in ZigBeeFramingTypes.cs; it frames and unframes,
 * it does not encrypt (the APS ENCRYPTION option is never set, the key schedule is only kept).
 *
 * Frame, all fields little-endian, no padding:
 *   ZB_SERIAL_HEADER  stx(0x02) functionCode len spare srcNodeID(2) dstNodeID(2)            8 bytes
 *   APS_HEADER        profileId(2) clusterId(2) srcEp dstEp options(2) groupId(2) sequence  11 bytes
 *   ZCL_HEADER        frameControl seqNum cmdID                                           3 bytes
 *   payload           0..ZB_MAX_PAYLOAD bytes
 *   LRC               two's complement of the byte sum from functionCode to the payload's end
 *   ETX               0x03
 * "len" counts the bytes from the APS header to the payload's end.
 *
 * Return codes (as ZigbeeFrame maps them): -1 PAYLOAD_EXCEED_MAX, -2 BUFFER_TOO_SMALL, -3 INVALID_FRAME,
 * -4 LRC_ERROR, -5 INVALID_PROFILE_ID.
 */
#include <stdio.h>
#include <stdint.h>
#include <string.h>

#define ZB_STX 0x02
#define ZB_ETX 0x03
#define ZB_FC_APS_DATA 0x01
#define ZB_PROFILE_ID 0x0104          /* ZigBee Home Automation */
#define ZB_ENDPOINT 0x01
#define ZB_APS_OPTION_RETRY 0x0040
#define ZB_ZCL_WRITE_ATTRIBUTES 0x02
#define ZB_HUB_NODE_ID 0x0000         /* the coordinator that builds the frames */

#define ZB_SERIAL_HDR_LEN 8
#define ZB_APS_HDR_LEN 11
#define ZB_ZCL_HDR_LEN 3
#define ZB_OVERHEAD (ZB_SERIAL_HDR_LEN + ZB_APS_HDR_LEN + ZB_ZCL_HDR_LEN + 2)
#define ZB_MAX_PAYLOAD 77             /* ApplicationPayload.MaxSize */

#define PAYLOAD_EXCEED_MAX (-1)
#define BUFFER_TOO_SMALL (-2)
#define INVALID_FRAME (-3)
#define LRC_ERROR (-4)
#define INVALID_PROFILE_ID (-5)

#define AES_128_KEY_SCHEDULE_SIZE 44

typedef struct {
    uint8_t ZCLSeqNum;
    uint32_t OTAkeySchedule[AES_128_KEY_SCHEDULE_SIZE];
} ZB_CONTEXT;

static void put16(uint8_t *p, uint16_t v) { p[0] = (uint8_t)v; p[1] = (uint8_t)(v >> 8); }
static uint16_t get16(const uint8_t *p) { return (uint16_t)(p[0] | (p[1] << 8)); }

static uint8_t lrc(const uint8_t *p, int n)
{
    uint8_t sum = 0;
    for (int i = 0; i < n; i++) sum += p[i];
    return (uint8_t)(-sum);
}

/* The context: sequence number from 0, the key words taken from the extended PAN id (8 bytes, twice). */
void ZB_initContext(const uint8_t *xPANID, ZB_CONTEXT *ctx)
{
    memset(ctx, 0, sizeof(*ctx));
    for (int w = 0; w < 4; w++) {
        const uint8_t *k = xPANID + (w % 2) * 4;
        ctx->OTAkeySchedule[w] = (uint32_t)k[0] << 24 | (uint32_t)k[1] << 16 | (uint32_t)k[2] << 8 | k[3];
    }
}

int ZB_buildZigBeeFrame(ZB_CONTEXT *ctx, uint8_t *OTAMsg, int MaxMsgLen, const uint8_t *payload, int payloadLen,
                        uint16_t DstNodeID, uint16_t clusterID)
{
    if (payloadLen < 0 || (payloadLen > 0 && payload == NULL)) return INVALID_FRAME;
    if (payloadLen > ZB_MAX_PAYLOAD) return PAYLOAD_EXCEED_MAX;
    int total = ZB_OVERHEAD + payloadLen;
    if (OTAMsg == NULL || MaxMsgLen < total) return BUFFER_TOO_SMALL;

    uint8_t seq = ctx->ZCLSeqNum++;
    uint8_t *p = OTAMsg;
    p[0] = ZB_STX;
    p[1] = ZB_FC_APS_DATA;
    p[2] = (uint8_t)(ZB_APS_HDR_LEN + ZB_ZCL_HDR_LEN + payloadLen);
    p[3] = 0;
    put16(p + 4, ZB_HUB_NODE_ID);
    put16(p + 6, DstNodeID);
    p += ZB_SERIAL_HDR_LEN;
    put16(p, ZB_PROFILE_ID);
    put16(p + 2, clusterID);
    p[4] = ZB_ENDPOINT;
    p[5] = ZB_ENDPOINT;
    put16(p + 6, ZB_APS_OPTION_RETRY);
    put16(p + 8, 0);
    p[10] = seq;
    p += ZB_APS_HDR_LEN;
    p[0] = 0x00;
    p[1] = seq;
    p[2] = ZB_ZCL_WRITE_ATTRIBUTES;
    p += ZB_ZCL_HDR_LEN;
    if (payloadLen > 0) memcpy(p, payload, (size_t)payloadLen);
    p += payloadLen;
    p[0] = lrc(OTAMsg + 1, total - 3);
    p[1] = ZB_ETX;
    return total;
}

/* Checks a frame; returns its payload length or an error code. */
static int checkFrame(const uint8_t *m, int msgLen)
{
    if (m == NULL || msgLen < ZB_OVERHEAD) return INVALID_FRAME;
    int payloadLen = m[2] - (ZB_APS_HDR_LEN + ZB_ZCL_HDR_LEN);
    if (m[0] != ZB_STX || payloadLen < 0 || ZB_OVERHEAD + payloadLen > msgLen || m[ZB_OVERHEAD + payloadLen - 1] != ZB_ETX)
        return INVALID_FRAME;
    if (lrc(m + 1, ZB_OVERHEAD + payloadLen - 3) != m[ZB_OVERHEAD + payloadLen - 2]) return LRC_ERROR;
    if (get16(m + ZB_SERIAL_HDR_LEN) != ZB_PROFILE_ID) return INVALID_PROFILE_ID;
    return payloadLen;
}

int ZB_extractPayload(ZB_CONTEXT *ctx, const uint8_t *OTAMsg, int msgLen, uint8_t *payload,
                      uint16_t *srcNodeID, uint16_t *DstEndpoint, uint16_t *clusterID)
{
    int payloadLen = checkFrame(OTAMsg, msgLen);
    if (payloadLen < 0) return payloadLen;
    /* the caller's buffer (ApplicationPayload.Message) holds ZB_MAX_PAYLOAD bytes; a longer payload is refused */
    if ((payload == NULL && payloadLen > 0) || payloadLen > ZB_MAX_PAYLOAD) return BUFFER_TOO_SMALL;
    const uint8_t *aps = OTAMsg + ZB_SERIAL_HDR_LEN;
    *srcNodeID = get16(OTAMsg + 4);
    *clusterID = get16(aps + 2);
    *DstEndpoint = aps[5];
    memcpy(payload, aps + ZB_APS_HDR_LEN + ZB_ZCL_HDR_LEN, (size_t)payloadLen);
    return payloadLen;
}

void ZB_showFrame(ZB_CONTEXT *ctx, const uint8_t *OTAMsg, int msgLen)
{
    int payloadLen = checkFrame(OTAMsg, msgLen);
    if (payloadLen < 0) {
        printf("ZigBee frame: invalid (%d), %d bytes\n", payloadLen, msgLen);
        return;
    }
    const uint8_t *aps = OTAMsg + ZB_SERIAL_HDR_LEN;
    const uint8_t *zcl = aps + ZB_APS_HDR_LEN;
    printf("ZigBee frame: src 0x%04X dst 0x%04X profile 0x%04X cluster 0x%04X ep %u->%u options 0x%04X "
           "seq %u ZCL fc 0x%02X cmd 0x%02X payload %d:",
           get16(OTAMsg + 4), get16(OTAMsg + 6), get16(aps), get16(aps + 2), aps[4], aps[5], get16(aps + 6),
           aps[10], zcl[0], zcl[2], payloadLen);
    for (int i = 0; i < payloadLen; i++) printf(" %02X", zcl[ZB_ZCL_HDR_LEN + i]);
    printf("\n");
    fflush(stdout);
}
