/*
 * Stand-in for user32.dll: the window title calls of src/FendaLix/mainForm.cs. Not part of
 * FendaLix itself. SetWindowText records a window's title in a file of the folder named by
 * FENDALIX_WINDOWS (/tmp/fendalix-windows when unset); FindWindow finds a recorded title of a
 * process that still runs.
 */
#include <dirent.h>
#include <errno.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define WINAPI __attribute__((visibility("default")))

static const char *windows_folder(void)
{
    const char *folder = getenv("FENDALIX_WINDOWS");
    return folder && *folder ? folder : "/tmp/fendalix-windows";
}

WINAPI int SetWindowText(intptr_t hwnd, const char *title)
{
    char path[4096];
    FILE *f;
    mkdir(windows_folder(), 0777);
    snprintf(path, sizeof path, "%s/%d-%lx", windows_folder(), (int)getpid(), (unsigned long)hwnd);
    if (!(f = fopen(path, "w")))
        return 0;
    fputs(title ? title : "", f);
    return fclose(f) == 0;
}

WINAPI intptr_t FindWindow(const char *class_name, const char *title)
{
    char path[4096], text[1024];
    struct dirent *entry;
    unsigned long hwnd;
    intptr_t found = 0;
    int pid;
    size_t n;
    FILE *f;
    DIR *dir = opendir(windows_folder());
    (void)class_name;
    while (dir && !found && (entry = readdir(dir)) != NULL) {
        if (sscanf(entry->d_name, "%d-%lx", &pid, &hwnd) != 2)
            continue;
        snprintf(path, sizeof path, "%s/%s", windows_folder(), entry->d_name);
        if (kill(pid, 0) != 0 && errno == ESRCH) {
            unlink(path);  /* the process has ended */
            continue;
        }
        if (!(f = fopen(path, "r")))
            continue;
        n = fread(text, 1, sizeof text - 1, f);
        text[n] = 0;
        fclose(f);
        if (!title || !strcmp(text, title))
            found = hwnd ? (intptr_t)hwnd : pid;
    }
    if (dir)
        closedir(dir);
    return found;
}
