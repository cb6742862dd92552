/*
 * Stand-in for the desktop's Simple MAPI mail client (MAPI32.DLL), which this machine lacks. Mono loads it in
 * MAPI32.DLL's place (the dllmap in MessageViewer.exe.config). MAPISendMail writes each message it is given
 * (recipients, subject, body) to a new file in the folder that MAPI_OUTBOX names (else the temp folder);
 * MAPILogoff only answers, so that a caller can find the client.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <time.h>
#include <unistd.h>

/* The Windows layout: ULONG is 32 bits, pointers are native. */
typedef struct {
    uint32_t ulReserved;
    uint32_t ulRecipClass;
    char *lpszName;
    char *lpszAddress;
    uint32_t ulEIDSize;
    void *lpEntryID;
} MapiRecipDesc;

typedef struct {
    uint32_t ulReserved;
    char *lpszSubject;
    char *lpszNoteText;
    char *lpszMessageType;
    char *lpszDateReceived;
    char *lpszConversationID;
    uint32_t flFlags;
    MapiRecipDesc *lpOriginator;
    uint32_t nRecipCount;
    MapiRecipDesc *lpRecips;
    uint32_t nFileCount;
    void *lpFiles;
} MapiMessage;

#define SUCCESS_SUCCESS 0
#define MAPI_E_FAILURE 2
#define MAPI_TO 1
#define MAPI_CC 2

uint32_t MAPILogoff(uintptr_t session, uintptr_t uiParam, uint32_t flags, uint32_t reserved)
{
    return SUCCESS_SUCCESS;
}

uint32_t MAPISendMail(uintptr_t session, uintptr_t uiParam, MapiMessage *message, uint32_t flags, uint32_t reserved)
{
    const char *folder = getenv("MAPI_OUTBOX");
    char path[4096];
    static unsigned counter = 0;
    FILE *file;
    uint32_t i;

    if (message == NULL)
        return MAPI_E_FAILURE;
    if (folder == NULL || *folder == 0)
        folder = getenv("TMPDIR") ? getenv("TMPDIR") : "/tmp";
    snprintf(path, sizeof path, "%s/mapi-%ld-%d-%u.txt", folder, (long)time(NULL), (int)getpid(), counter++);
    file = fopen(path, "w");
    if (file == NULL)
        return MAPI_E_FAILURE;
    for (i = 0; i < message->nRecipCount; i++) {
        MapiRecipDesc *recipient = &message->lpRecips[i];
        fprintf(file, "%s: %s\n", recipient->ulRecipClass == MAPI_CC ? "Cc" : "To",
                recipient->lpszAddress ? recipient->lpszAddress : (recipient->lpszName ? recipient->lpszName : ""));
    }
    fprintf(file, "Subject: %s\n\n%s\n", message->lpszSubject ? message->lpszSubject : "",
            message->lpszNoteText ? message->lpszNoteText : "");
    fclose(file);
    return SUCCESS_SUCCESS;
}
