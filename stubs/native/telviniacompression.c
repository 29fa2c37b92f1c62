/*
 * Stand-in for the native Telvinia.IO.Compression.dll (CalcCompressSize, CalcDecompressSize,
 * CompressData, DecompressData) used by Telvinia.IO.Stream.CompressionWrappers, written over zlib.
 * Reached from Mono through a <dllmap> in the exe's config.
 * Data format: 4 bytes original size (little endian), then a zlib stream.
 */
#include <stdint.h>
#include <zlib.h>

#define HEADER 4

/* Room the caller needs for the compressed form of size bytes. */
uint32_t CalcCompressSize(const unsigned char *buf, uint32_t size)
{
    (void)buf;
    return HEADER + (uint32_t)compressBound(size);
}

/* Size of the data once decompressed, read from the header; 0 when there is none. */
uint32_t CalcDecompressSize(const unsigned char *buf, uint32_t size)
{
    if (buf == 0 || size < HEADER)
        return 0;
    return (uint32_t)buf[0] | (uint32_t)buf[1] << 8 | (uint32_t)buf[2] << 16 | (uint32_t)buf[3] << 24;
}

/* Compresses insize bytes into outbuf (capacity *outsize); *outsize becomes the bytes written. */
int CompressData(const unsigned char *inbuf, uint32_t insize, unsigned char *outbuf, uint32_t *outsize)
{
    uLongf len;
    if (outbuf == 0 || outsize == 0 || *outsize < HEADER)
        return 0;
    len = *outsize - HEADER;
    if (compress2(outbuf + HEADER, &len, inbuf, insize, Z_BEST_COMPRESSION) != Z_OK)
        return 0;
    outbuf[0] = insize & 0xFF;
    outbuf[1] = (insize >> 8) & 0xFF;
    outbuf[2] = (insize >> 16) & 0xFF;
    outbuf[3] = (insize >> 24) & 0xFF;
    *outsize = (uint32_t)(len + HEADER);
    return 1;
}

/* Decompresses insize bytes into outbuf (capacity *outsize); *outsize becomes the bytes written. */
int DecompressData(const unsigned char *inbuf, uint32_t insize, unsigned char *outbuf, uint32_t *outsize)
{
    uLongf len;
    if (inbuf == 0 || outsize == 0 || insize < HEADER)
        return 0;
    if (CalcDecompressSize(inbuf, insize) > *outsize)
        return 0;
    len = *outsize;
    if (uncompress(outbuf, &len, inbuf + HEADER, insize - HEADER) != Z_OK)
        return 0;
    *outsize = (uint32_t)len;
    return 1;
}
