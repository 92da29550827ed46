/*
 * Stand-in for the power management calls of coredll.dll on Windows Mobile
 * (PowerPolicyNotify, SetSystemPowerState). The device's power state is not touched:
 * each call appends one line to a log file, named by the environment variable
 * COREDLL_LOG (default "coredll.log" in the current directory), e.g.
 *
 *   PowerPolicyNotify 3 1
 *   SetSystemPowerState (null) 0x00100000 0x1000
 *
 * Both calls report success: PowerPolicyNotify returns TRUE, SetSystemPowerState
 * returns ERROR_SUCCESS (0).
 */
#include <stdio.h>
#include <stdlib.h>

static FILE *open_log(void)
{
	const char *path = getenv("COREDLL_LOG");

	if (!path || !*path)
		path = "coredll.log";
	return fopen(path, "a");
}

int PowerPolicyNotify(int message, int data)
{
	FILE *f = open_log();

	if (f) {
		fprintf(f, "PowerPolicyNotify %d %d\n", message, data);
		fclose(f);
	}
	return 1;
}

int SetSystemPowerState(const char *state, int state_flags, int options)
{
	FILE *f = open_log();

	if (f) {
		fprintf(f, "SetSystemPowerState %s 0x%08x 0x%x\n",
			state ? state : "(null)", (unsigned)state_flags, (unsigned)options);
		fclose(f);
	}
	return 0;
}
