/*
 * Stand-in for the port-service library hppatusg01 (a device service): the XML data of a port is
 * read from files in the folder named by the environment variable HPPATUSG01_DIR, usually the
 * device stand-in's pages folder.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

/* Callers size the buffer to 4096 characters before calling. */
#define XML_BUFFER_SIZE 4096

long UpdateXMLData(const char *xmlFileName, const char *portName, char *xmlBuffer)
{
    const char *dir = getenv("HPPATUSG01_DIR");
    char path[4096];
    FILE *f;
    size_t n;

    xmlBuffer[0] = '\0';
    if (dir == NULL || xmlFileName == NULL || strchr(xmlFileName, '/') != NULL)
        return 1;
    snprintf(path, sizeof path, "%s/%s", dir, xmlFileName);
    f = fopen(path, "rb");
    if (f == NULL)
        return 1;
    n = fread(xmlBuffer, 1, XML_BUFFER_SIZE - 1, f);
    xmlBuffer[n] = '\0';
    fclose(f);
    return 0;
}

long IsDeviceConnected(const char *portName)
{
    const char *dir = getenv("HPPATUSG01_DIR");
    struct stat st;
    return dir != NULL && stat(dir, &st) == 0 && S_ISDIR(st.st_mode);
}
