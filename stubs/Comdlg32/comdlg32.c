/* Stand-in for the Windows file dialog (Comdlg32.dll's GetOpenFileName): prints the dialog's title,
   then reads the chosen path as one line of standard input; an empty line cancels. */
#include <stdint.h>
#include <stdio.h>
#include <unistd.h>

/* The OPENFILENAME layout, in the order of the player's FileOpenDialog. */
typedef struct {
    int32_t structSize;
    void *dlgOwner, *instance;
    const char *filter;
    char *customFilter;
    int32_t maxCustFilter, filterIndex;
    char *file;
    int32_t maxFile;
    char *fileTitle;
    int32_t maxFileTitle;
    const char *initialDir, *title;
    int32_t flags;
    int16_t fileOffset, fileExtension;
    const char *defExt;
    void *custData, *hook;
    const char *templateName;
    void *reservedPtr;
    int32_t reservedInt, flagsEx;
} OPENFILENAME;

int GetOpenFileName(OPENFILENAME *dialog)
{
    int n = 0;
    char c;
    printf("%s\n", dialog->title);
    fflush(stdout);
    /* A byte at a time, so that nothing after the line is taken from the caller. */
    while (read(0, &c, 1) == 1 && c != '\n') {
        if (n < dialog->maxFile - 1) {
            dialog->file[n++] = c;
        }
    }
    dialog->file[n] = '\0';
    return n > 0;
}
