/*
 * Stand-in for the kit's native library VNAKit.dll, the driver of a device these machines don't
 * have. It is not the device: it keeps the settings, checks them against fixed limits, computes a
 * recording from them and writes it as CSV or MAT files, so the program's own code can run.
 * Exports each EntryPoint that VNAKit/src/VNAKit.cs declares, with the C calling convention.
 */
#include <errno.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

/* Numbers as declared in VNAKit.cs */
enum { SUCCESS, NOT_INITIALIZED, NO_SETTINGS_APPLIED, NO_RECORDING, OUT_OF_RANGE, INVALID_SETTINGS,
       BAD_RESULT_SIZE, INSTRUMENT_NOT_FOUND, DEVICE_ERROR, INIT_FAILED, BAD_CONFIG, GENERAL_ERROR };
enum { VALID, FREQ_RANGE_MALFORMED, FREQ_OUT_OF_RANGE, FREQ_BAD_STEP, NPOINTS_OUT_OF_RANGE,
       RBW_OUT_OF_RANGE, RBW_BAD_STEP, POWER_OUT_OF_RANGE, POWER_BAD_STEP, NPOINTS_EXCEED_RBW };
enum { MAT_FORMAT, CSV_FORMAT };

#define N_TR_PORTS 6

typedef struct { double freqStartMHz, freqStopMHz; int numFreqPoints; } FrequencyRange;
typedef struct { FrequencyRange freqRange; double rbw_khz, outputPower_dbm; int txTr, mode; } RecordingSettings;
typedef struct { double real, imag; } Complex;
typedef struct { double min_MHz, max_MHz, step_MHz; int nPointsMin, nPointsMax; } FrequencyLimits;
typedef struct { double min_dbm, max_dbm, step_dbm; } PowerLimits;
typedef struct { double min_KHz, max_KHz, step_KHz; } RbwLimits;

static const FrequencyLimits freqLimits = { 50, 6000, 1, 1, 1001 };
static const PowerLimits powerLimits = { -40, 10, 0.5 };
static const RbwLimits rbwLimits = { 1, 1000, 1 };

/* The one device state of the process; Shutdown clears it all */
static int initialized, hasSettings, recordingNumber;
static char configFolder[4096];
static RecordingSettings applied;
static Complex *recording; /* N_TR_PORTS rows of applied.freqRange.numFreqPoints */
static FILE *logFile;

static int logged(const char *call, int result)
{
    if (logFile) {
        fprintf(logFile, "%s returned %d\n", call, result);
        fflush(logFile);
    }
    return result;
}
#define RETURN(result) return logged(__func__, (result))
#define REQUIRE_INIT() do { if (!initialized) RETURN(NOT_INITIALIZED); } while (0)

/* Creates every folder of path; a backslash separates folders too, as on the kit's platform */
static int make_dirs(char *path, int includeLast)
{
    if (!*path) return -1;
    for (char *p = path; *p; p++)
        if (*p == '\\') *p = '/';
    for (char *p = path + 1; *p; p++) {
        if (*p != '/') continue;
        *p = '\0';
        int failed = mkdir(path, 0777) != 0 && errno != EEXIST;
        *p = '/';
        if (failed) return -1;
    }
    return includeLast && mkdir(path, 0777) != 0 && errno != EEXIST ? -1 : 0;
}

static int off_step(double value, double min, double step)
{
    double steps = (value - min) / step;
    return fabs(steps - round(steps)) > 1e-9;
}

static int max_points(double rbw_KHz)
{
    double n = floor(10 * rbw_KHz);
    return n > freqLimits.nPointsMax ? freqLimits.nPointsMax : (int)n;
}

int VNAKit_nMaxPoints_ForRbw(double rbw_KHz)
{
    return logged(__func__, max_points(rbw_KHz));
}

double VNAKit_MinRbwKhz_ForNPoints(int nFreqPoints)
{
    double rbw = ceil(nFreqPoints / 10.0);
    logged(__func__, SUCCESS);
    return rbw < 1 ? 1 : rbw;
}

FrequencyLimits VNAKit_GetFrequencyLimits(void) { logged(__func__, SUCCESS); return freqLimits; }
PowerLimits VNAKit_GetPowerLimits(void) { logged(__func__, SUCCESS); return powerLimits; }
RbwLimits VNAKit_GetRbwLimits(void) { logged(__func__, SUCCESS); return rbwLimits; }

int VNAKit_EnableLog(const char *pathLogFile)
{
    char path[4096];
    snprintf(path, sizeof path, "%s", pathLogFile);
    if (logFile) fclose(logFile);
    logFile = make_dirs(path, 0) == 0 ? fopen(path, "a") : NULL;
    RETURN(logFile ? SUCCESS : GENERAL_ERROR);
}

int VNAKit_SetConfigFile(const char *settingsFolder)
{
    snprintf(configFolder, sizeof configFolder, "%s", settingsFolder ? settingsFolder : "");
    RETURN(SUCCESS);
}

int VNAKit_Init(void)
{
    initialized = 1;
    RETURN(SUCCESS);
}

int VNAKit_Shutdown(void)
{
    initialized = hasSettings = recordingNumber = 0;
    configFolder[0] = '\0';
    free(recording);
    recording = NULL;
    logged(__func__, SUCCESS);
    if (logFile) fclose(logFile);
    logFile = NULL;
    return SUCCESS;
}

int VNAKit_EnterStandbyMode(void)
{
    REQUIRE_INIT();
    RETURN(SUCCESS);
}

static int validate(const RecordingSettings s)
{
    const FrequencyRange *f = &s.freqRange;
    int status = VALID;
    if (f->freqStartMHz > f->freqStopMHz)
        status = FREQ_RANGE_MALFORMED;
    else if (f->freqStartMHz < freqLimits.min_MHz || f->freqStopMHz > freqLimits.max_MHz)
        status = FREQ_OUT_OF_RANGE;
    else if (off_step(f->freqStartMHz, freqLimits.min_MHz, freqLimits.step_MHz) ||
             off_step(f->freqStopMHz, freqLimits.min_MHz, freqLimits.step_MHz))
        status = FREQ_BAD_STEP;
    else if (f->numFreqPoints < freqLimits.nPointsMin || f->numFreqPoints > freqLimits.nPointsMax)
        status = NPOINTS_OUT_OF_RANGE;
    else if (s.rbw_khz < rbwLimits.min_KHz || s.rbw_khz > rbwLimits.max_KHz)
        status = RBW_OUT_OF_RANGE;
    else if (off_step(s.rbw_khz, rbwLimits.min_KHz, rbwLimits.step_KHz))
        status = RBW_BAD_STEP;
    else if (s.outputPower_dbm < powerLimits.min_dbm || s.outputPower_dbm > powerLimits.max_dbm)
        status = POWER_OUT_OF_RANGE;
    else if (off_step(s.outputPower_dbm, powerLimits.min_dbm, powerLimits.step_dbm))
        status = POWER_BAD_STEP;
    else if (f->numFreqPoints > max_points(s.rbw_khz))
        status = NPOINTS_EXCEED_RBW;
    return status;
}

/* A pure check against the limits, so it needs no Init; it returns a settings status, not a result */
int VNAKit_ValidateSettings(RecordingSettings settings)
{
    RETURN(validate(settings));
}

int VNAKit_ApplySettings(RecordingSettings settings)
{
    REQUIRE_INIT();
    if (validate(settings) != VALID)
        RETURN(INVALID_SETTINGS);
    applied = settings;
    hasSettings = 1;
    free(recording);
    recording = NULL;
    RETURN(SUCCESS);
}

int VNAKit_GetFreqVectorSizeDouble(int *sizeDouble)
{
    REQUIRE_INIT();
    if (!hasSettings) RETURN(NO_SETTINGS_APPLIED);
    *sizeDouble = applied.freqRange.numFreqPoints;
    RETURN(SUCCESS);
}

static double frequency(int i)
{
    const FrequencyRange *f = &applied.freqRange;
    return f->numFreqPoints == 1 ? f->freqStartMHz
        : f->freqStartMHz + i * (f->freqStopMHz - f->freqStartMHz) / (f->numFreqPoints - 1);
}

int VNAKit_GetFreqVector_MHz(int sizeDouble, double *resultBuffer)
{
    REQUIRE_INIT();
    if (!hasSettings) RETURN(NO_SETTINGS_APPLIED);
    if (sizeDouble < applied.freqRange.numFreqPoints) RETURN(BAD_RESULT_SIZE);
    for (int i = 0; i < applied.freqRange.numFreqPoints; i++)
        resultBuffer[i] = frequency(i);
    RETURN(SUCCESS);
}

int VNAKit_GetActualRBW_KHz(double *actualRBW_KHz)
{
    REQUIRE_INIT();
    if (!hasSettings) RETURN(NO_SETTINGS_APPLIED);
    *actualRBW_KHz = applied.rbw_khz;
    RETURN(SUCCESS);
}

/* Each receiving port sees the output power less a loss that grows with the frequency and its
 * distance from txTr, delayed by that distance; the port that transmits sees a weak reflection. */
int VNAKit_Record(void)
{
    REQUIRE_INIT();
    if (!hasSettings) RETURN(NO_SETTINGS_APPLIED);
    int n = applied.freqRange.numFreqPoints;
    free(recording);
    recording = malloc(sizeof(Complex) * N_TR_PORTS * n);
    if (!recording) RETURN(GENERAL_ERROR);
    for (int rx = 1; rx <= N_TR_PORTS; rx++) {
        int distance = abs(rx - applied.txTr);
        for (int i = 0; i < n; i++) {
            double f = frequency(i);
            double lossDb = (distance ? 3.0 * distance : 20.0) + 0.002 * f;
            double amplitude = pow(10, (applied.outputPower_dbm - lossDb) / 20);
            double phase = -2 * M_PI * f * 1e-3 * (1 + distance);
            recording[(rx - 1) * n + i] = (Complex){ amplitude * cos(phase), amplitude * sin(phase) };
        }
    }
    recordingNumber++;
    RETURN(SUCCESS);
}

int VNAKit_GetResult_NoStruct(Complex *resultBuffer, int nRxTrs, int nFrequenciesMeasured)
{
    REQUIRE_INIT();
    if (!recording) RETURN(NO_RECORDING);
    if (nRxTrs != N_TR_PORTS || nFrequenciesMeasured != applied.freqRange.numFreqPoints)
        RETURN(BAD_RESULT_SIZE);
    memcpy(resultBuffer, recording, sizeof(Complex) * N_TR_PORTS * nFrequenciesMeasured);
    RETURN(SUCCESS);
}

/* One value to write: part 0 the frequency, 1 the real part, 2 the imaginary part of a row's cell */
static double value(int part, int row, int i)
{
    int n = applied.freqRange.numFreqPoints;
    return part == 0 ? frequency(i) : part == 1 ? recording[row * n + i].real : recording[row * n + i].imag;
}

static int write_csv(const char *outDir, const char *variable, int part)
{
    char path[4200];
    snprintf(path, sizeof path, "%s/Recording%d_%s.csv", outDir, recordingNumber, variable);
    FILE *file = fopen(path, "w");
    if (!file) return -1;
    for (int row = 0; row < (part ? N_TR_PORTS : 1); row++)
        for (int i = 0; i < applied.freqRange.numFreqPoints; i++)
            fprintf(file, "%.17g%s", value(part, row, i), i + 1 < applied.freqRange.numFreqPoints ? "," : "\n");
    return fclose(file);
}

/* A Level 4 MAT-file matrix: type, rows, columns, imagf, name length; the name; doubles by column */
static void write_mat_variable(FILE *file, const char *variable, int part)
{
    int rows = part ? N_TR_PORTS : 1, columns = applied.freqRange.numFreqPoints;
    int header[5] = { 0, rows, columns, 0, (int)strlen(variable) + 1 };
    fwrite(header, sizeof header, 1, file);
    fwrite(variable, header[4], 1, file);
    for (int i = 0; i < columns; i++)
        for (int row = 0; row < rows; row++) {
            double v = value(part, row, i);
            fwrite(&v, sizeof v, 1, file);
        }
}

int VNAKit_WriteRecording(const char *outDir, int format)
{
    static const char *variables[] = { "freq_MHz", "real", "imag" };
    REQUIRE_INIT();
    if (!recording) RETURN(NO_RECORDING);
    char dir[4096];
    snprintf(dir, sizeof dir, "%s", outDir);
    if (make_dirs(dir, 1) != 0) RETURN(GENERAL_ERROR);
    if (format == CSV_FORMAT) {
        for (int part = 0; part < 3; part++)
            if (write_csv(dir, variables[part], part) != 0) RETURN(GENERAL_ERROR);
        RETURN(SUCCESS);
    }
    char path[4200];
    snprintf(path, sizeof path, "%s/Recording%d.mat", dir, recordingNumber);
    FILE *file = fopen(path, "wb");
    if (!file) RETURN(GENERAL_ERROR);
    for (int part = 0; part < 3; part++)
        write_mat_variable(file, variables[part], part);
    RETURN(fclose(file) == 0 ? SUCCESS : GENERAL_ERROR);
}
