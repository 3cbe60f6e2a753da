/*
 * Stand-in for Windows' shell32.dll, built as libshell32.so for mono's [DllImport("shell32.dll")].
 * Only ShellExecute is given: it starts `file` with `parameters` (one argument) in the
 * background, in `directory` when one is given, and returns a value above 32 on success as
 * Windows does (2, "file not found", when the file cannot be run). A thread of this library
 * waits for the started program, so that it leaves no zombie once it ends.
 */
#include <pthread.h>
#include <stdint.h>
#include <sys/types.h>
#include <sys/wait.h>
#include <unistd.h>

static void *reap(void *arg)
{
    waitpid((pid_t)(intptr_t)arg, NULL, 0);
    return NULL;
}

void *ShellExecute(void *hwnd, const char *operation, const char *file, const char *parameters,
                   const char *directory, int show)
{
    pthread_t thread;
    pid_t pid;
    if (file == NULL || access(file, X_OK) != 0)
    {
        return (void *)2;
    }
    pid = fork();
    if (pid < 0)
    {
        return (void *)2;
    }
    if (pid == 0)
    {
        setsid();
        if (directory != NULL && *directory != '\0' && chdir(directory) != 0)
        {
            _exit(127);
        }
        if (parameters != NULL && *parameters != '\0')
        {
            execl(file, file, parameters, (char *)NULL);
        }
        else
        {
            execl(file, file, (char *)NULL);
        }
        _exit(127);
    }
    if (pthread_create(&thread, NULL, reap, (void *)(intptr_t)pid) == 0)
    {
        pthread_detach(thread);
    }
    return (void *)42;
}
