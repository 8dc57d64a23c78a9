/*
 * Stand-in for cpsanalysis.dll, the native scoring library of the program (not available).
 * Written from its callers (010 Prinonia.Polygraph.Analysis: F90.cs, Scoresheet, EssScore, OssScore,
 * ProbabilityScore, ResponseMagnitudeScore, UserMeasurement; 009 Win32.cs). It is NOT the real
 * scoring: its features and rules below are simple and not validated for examinations.
 * Every routine reports through the log callback that the stand-in is in use.
 *
 * Arrays arrive as C# row-major blocks: C# T[a,b,c] is read here as T[a][b][c].
 * Slots: chart slot s = 0..15, legacy channel ch = 0..5 (0 TR, 1 AR, 2 EDA, 3 cuff, 4 pleth, 5 activity).
 *
 * Rules:
 * - Setters copy what they are given; getters copy out what was kept or computed.
 * - lodata: for each slot with questions and each present channel, the window of question q runs from
 *   the onset/offset/answer time chosen by YIBEGIN (0 = onset) plus YRBEGINOFFSET seconds, to the time
 *   chosen by YIEND plus YRENDOFFSET (YIEND 0 or an empty window: begin + 5 s). Window index for a
 *   channel: 0 respiration (ch 0,1,5), 1 EDA (ch 2), 2 cardio (ch 3,4). Samples are taken as given (sample
 *   units; CRGAIN/CROFFSET are kept but not applied) at the channel's rate (CIFREQ, else YIFREQ); EDA
 *   reads the high-passed row 16 when YISCHIGHPASS is 1.
 *   Feature: respiration and activity = line length (sum of |x[i+1]-x[i]|), EDA and cardio =
 *   peak-to-trough (max - min). IRAW = JRAW = rounded feature. Errors: -1 channel absent, -2 window outside the data,
 *   -3 ignored (CCIGNOR 'i' at the question, when YIEDITFLAG is 1), -4 pleth while YINSCHN[1] is 0.
 *   SCORETIME = window in ms. ZSCORE (ch 0..3) = (x - mean) / sd over the error-free R and C questions
 *   of that chart and channel.
 * - transform_jraw: for channels whose flag is 1, each JRAW of the chart becomes the mean of itself
 *   and its neighbouring questions (q-1, q, q+1); other channels are left as they are.
 * - rmagnit: over selected charts and questions without error, WSCORE[s][ch+1][q] = feature / mean
 *   feature of the chart's C questions on that channel (ch 0..3); LSCORE[s][k][q] = 1 where measured,
 *   k = 0 respiration, 3 EDA, 4 cuff. RQLABL = R labels in order of first appearance; SORTMN = mean
 *   WSCORE of each R label over its charts and channels, sorted high to low, QLABEL in that order.
 * - ossscore: per selected chart (NSCORE row = slot - 1), channel and selected, error-free R question:
 *   ratio = feature / control mean; ratio >= 1.1 gives -1, ratio <= 1/1.1 gives +1, else 0 (EDA
 *   counts double). Total = sum, numScores = count. MMATRIX packs rounded features of non-ignored R and
 *   C questions, RATIO the ratios of non-ignored R questions (channels 0..3).
 * - probabl: per R label j (at most 6) and type t (0 respiration, 1 EDA, 2 cuff), ZRMEAN[t][j] = mean
 *   z of the label, ZCMEAN[t] = mean z of C questions, ZDIFF[t] = ZCMEAN[t] - mean of ZRMEAN[t][.].
 *   d_j = sum over t of (ZCMEAN[t] - ZRMEAN[t][j]); likelihood row j = (exp(-(d-1)^2/2),
 *   exp(-(d+1)^2/2)) (truthful, deceptive); row 6 = product of the label rows. PPT/PROBT by Bayes
 *   with PRIOR (0.5 until Score_SetPRIOR).
 * - recalc_probabl: PRIOR = given prior; PPT/PROBT by Bayes from the given table.
 * - rdchrt: "chart.Cnn" selects slot nn of the last lodata; ierr = 1 (and a notification) when empty.
 * - dspusermeasure: on legacy channel (1-based) of that slot, from sample start to end:
 *   [3] peak amplitude = max - min, [4] line length, [5] level = mean, [6] rate = local maxima per
 *   minute, [7] area = sum of (x - min) / sample rate (Hz); [0] channel, [1] start, [2] end. Text: [0] chart,
 *   [1] channel label, [2] label of the last question whose onset is at or before the span start.
 */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))
#define NS 16
#define NQ 60
#define NC 16
#define NROW 18
#define NDAT 100000

typedef void (*log_cb)(short, const uint16_t *, const uint16_t *, short, short);
typedef void (*note_cb)(short, const uint16_t *, const uint16_t *, short, short);
typedef short (*conf_cb)(const uint16_t *, const uint16_t *, short, short);
static log_cb g_log;
static note_cb g_note;
static conf_cb g_conf;

/* inputs */
static char scsn[256];
static int yibegin[3], yiend[3], yifreq[16], yischighpass, yisigtyp[16], yinschn[3], yieditflag;
static float yrbeginoffset[3], yrendoffset[3], prior = 0.5f;
static int cinques[NS], ciqontm[NS][NQ], ciqofftm[NS][NQ], ciqanstm[NS][NQ], cindat[NS][NC];
static float croffset[NS][NC], crgain[NS][NC];
static int cidata[NS][NROW][NDAT];
static int cichn[NS][NC], cinterqtm[NS], cisigtyp[NS][NC], cifreq[NS][NC], lqselect[NS][61];
static unsigned char ccqlbl[NS][NQ][3], ccqtyp[NS][NQ], ccignor[NS][NC][256];
/* results */
static double feat[NS][6][NQ];
static int err[NS][6][NQ];
static int iraw[2][NS][7][NQ], jraw[2][NS][7][NQ], scoretime[2][NS][6][NQ][2], screrr[2][NS][6][NQ];
static float zscore[NS][5][NQ];
static int lscore[NS][5][NQ], nscore[15][6][NQ], mmatrix[15][4][NQ], idxrq;
static float wscore[NS][5][NQ], sortmn[NQ], ratio[15][4][NQ], ppt[6], probt;
static float zcmean[4], zrmean[4][6], zdiff[4];
static unsigned char qlabel[NQ][3], rqlabl[200][3];
static int um_slot = -1;
static float drusermeas[8];
static unsigned char dcusermeas[3][12];

static void say(short level, const char *msg)
{
    uint16_t src[32], text[256];
    const char *s = "cpsanalysis stand-in";
    int i, n = (int)strlen(s), m = (int)strlen(msg);
    if (!g_log) return;
    for (i = 0; i <= n; i++) src[i] = (uint16_t)s[i];
    for (i = 0; i < m && i < 255; i++) text[i] = (uint16_t)(unsigned char)msg[i];
    text[i] = 0;
    g_log(level, src, text, (short)n, (short)i);
}

EXPORT void SetLogCallback(log_cb cb) { g_log = cb; say(2, "log callback set (stand-in scoring, not validated)"); }
EXPORT void SetNotificationCallback(note_cb cb) { g_note = cb; }
EXPORT void SetConfirmationCallback(conf_cb cb) { g_conf = cb; }

#define COPY(dst, src) memcpy((void *)(dst), (const void *)(src), sizeof(dst))
EXPORT void Subject_SetSCSN(const char *s) { strncpy(scsn, s, sizeof(scsn) - 1); }
EXPORT void System_SetYIBEGIN(const int *a) { COPY(yibegin, a); }
EXPORT void System_SetYIEND(const int *a) { COPY(yiend, a); }
EXPORT void System_SetYRBEGINOFFSET(const float *a) { COPY(yrbeginoffset, a); }
EXPORT void System_SetYRENDOFFSET(const float *a) { COPY(yrendoffset, a); }
EXPORT void System_SetYIFREQ(const int *a) { COPY(yifreq, a); }
EXPORT void System_SetYISCHIGHPASS(const int *v) { yischighpass = *v; }
EXPORT void System_SetYISIGTYP(const int *a) { COPY(yisigtyp, a); }
EXPORT void System_SetYINSCHN(const int *a) { COPY(yinschn, a); }
EXPORT void System_SetYIEDITFLAG(const int *v) { yieditflag = *v; }
EXPORT void Charts_SetCINQUES(const int *a) { COPY(cinques, a); }
EXPORT void Charts_SetCIQONTM_charts(const int *a) { COPY(ciqontm, a); }
EXPORT void Charts_SetCIQOFFTM_charts(const int *a) { COPY(ciqofftm, a); }
EXPORT void Charts_SetCIQANSTM_charts(const int *a) { COPY(ciqanstm, a); }
EXPORT void Charts_SetCINDAT_charts(const int *a) { COPY(cindat, a); }
EXPORT void Charts_SetCROFFSET(const float *a) { COPY(croffset, a); }
EXPORT void Charts_SetCRGAIN(const float *a) { COPY(crgain, a); }
EXPORT void Charts_SetCICHN_charts(const int *a) { COPY(cichn, a); }
EXPORT void Charts_SetCINTERQTM(const int *a) { COPY(cinterqtm, a); }
EXPORT void Charts_SetCISIGTYP_charts(const int *a) { COPY(cisigtyp, a); }
EXPORT void Charts_SetCIFREQ_charts(const int *a) { COPY(cifreq, a); }
EXPORT void Charts_SetCCQLBL(const unsigned char *a) { COPY(ccqlbl, a); }
EXPORT void Charts_SetCCQTYP(const unsigned char *a) { COPY(ccqtyp, a); }
EXPORT void Charts_SetCCIGNOR(const unsigned char *a) { COPY(ccignor, a); }
EXPORT void Score_SetLQSELECT(const int *a) { COPY(lqselect, a); }
EXPORT void Score_SetPRIOR(const float *p) { prior = *p; }

/* Samples are kept only up to the longest channel of each slot (CINDAT is set before CIDATA). */
EXPORT void Charts_SetCIDATA_charts(const int *a)
{
    int s, r, c, n;
    for (s = 0; s < NS; s++) {
        for (n = 0, c = 0; c < NC; c++) if (cindat[s][c] > n) n = cindat[s][c];
        if (n > NDAT) n = NDAT;
        for (r = 0; r < NROW; r++)
            memcpy(cidata[s][r], a + ((size_t)s * NROW + r) * NDAT, (size_t)n * sizeof(int));
    }
}

#define GETTER(name, type, arr) EXPORT void name(type *out) { memcpy(out, arr, sizeof(arr)); }
GETTER(Score_GetIRAW, int, iraw)
GETTER(Score_GetJRAW, int, jraw)
GETTER(Score_GetSCORETIME, int, scoretime)
GETTER(Score_GetZSCORE, float, zscore)
GETTER(Score_GetSCOREERRS, int, screrr)
GETTER(Score_GetLSCORE, int, lscore)
GETTER(Score_GetWSCORE, float, wscore)
GETTER(Score_GetSORTMN, float, sortmn)
GETTER(Score_GetQLABEL, unsigned char, qlabel)
GETTER(Score_GetRQLABL, unsigned char, rqlabl)
GETTER(Score_GetNSCORE, int, nscore)
GETTER(Score_GetMMATRIX, int, mmatrix)
GETTER(Score_GetRATIO, float, ratio)
GETTER(Score_GetPPT, float, ppt)
GETTER(Score_GetZCMEAN, float, zcmean)
GETTER(Score_GetZRMEAN, float, zrmean)
GETTER(Score_GetZDIFF, float, zdiff)
GETTER(Dsp_GetDCUSERMEAS, unsigned char, dcusermeas)
GETTER(Dsp_GetDRUSERMEAS, float, drusermeas)
EXPORT void Score_GetPROBT(float *v) { *v = probt; }
EXPORT void Score_GetPRIOR(float *v) { *v = prior; }
EXPORT void Score_GetIDXRQ(int *v) { *v = idxrq; }

static int rate_of(int s, int ch)
{
    int f = cifreq[s][ch] > 0 ? cifreq[s][ch] : yifreq[ch];
    return f > 0 ? f : 30;
}
static double sample(int s, int row, int ch, int i) { (void)ch; return (double)cidata[s][row][i]; }
static int marker_ms(int s, int q, int kind)
{
    return kind == 2 ? ciqofftm[s][q] : kind == 3 ? ciqanstm[s][q] : ciqontm[s][q];
}
static int nques(int s) { return cinques[s] < NQ ? cinques[s] : NQ - 1; }
static int is_type(int s, int q, char t) { return ccqtyp[s][q] == (unsigned char)t; }
static int is_ignored(int s, int ch, int q) { return yieditflag == 1 && ccignor[s][ch][q] == 'i'; }
static int selected(int s, int q) { return lqselect[s][0] && lqselect[s][q + 1]; }

static void measure(int s, int ch, int q)
{
    int w = ch == 2 ? 1 : (ch == 3 || ch == 4) ? 2 : 0, f = rate_of(s, ch), row = ch, i, i0, i1;
    double b = marker_ms(s, q, yibegin[w]) + yrbeginoffset[w] * 1000.0, e, lo, hi, len = 0;
    e = yiend[w] ? marker_ms(s, q, yiend[w]) + yrendoffset[w] * 1000.0 : b + 5000.0;
    if (e <= b) e = b + 5000.0;
    scoretime[0][s][ch][q][0] = (int)b;
    scoretime[0][s][ch][q][1] = (int)e;
    if (ch == 2 && yischighpass == 1) row = 16;
    i0 = (int)(b * f / 1000.0);
    i1 = (int)(e * f / 1000.0);
    if (i1 > cindat[s][ch] - 1) i1 = cindat[s][ch] - 1;
    if (is_ignored(s, ch, q)) { err[s][ch][q] = -3; return; }
    if (ch == 4 && !yinschn[1]) { err[s][ch][q] = -4; return; }
    if (i0 < 0 || i1 <= i0) { err[s][ch][q] = -2; return; }
    lo = hi = sample(s, row, ch, i0);
    for (i = i0 + 1; i <= i1; i++) {
        double x = sample(s, row, ch, i);
        len += fabs(x - sample(s, row, ch, i - 1));
        if (x < lo) lo = x;
        if (x > hi) hi = x;
    }
    feat[s][ch][q] = (ch == 2 || ch == 3 || ch == 4) ? hi - lo : len;
    err[s][ch][q] = 0;
}

EXPORT void lodata(void)
{
    int s, ch, q, n, count = 0;
    char msg[400];
    memset(iraw, 0, sizeof iraw); memset(jraw, 0, sizeof jraw); memset(scoretime, 0, sizeof scoretime);
    memset(screrr, 0, sizeof screrr); memset(zscore, 0, sizeof zscore); memset(feat, 0, sizeof feat);
    memset(err, -1, sizeof err);
    for (s = 0; s < NS; s++)
        for (ch = 0; ch < 6; ch++) {
            double sum = 0, sq = 0, mean, sd;
            n = 0;
            for (q = 0; q < nques(s); q++) {
                err[s][ch][q] = -1;
                if (cichn[s][ch]) measure(s, ch, q);
                screrr[0][s][ch][q] = err[s][ch][q];
                if (err[s][ch][q]) continue;
                iraw[0][s][ch + 1][q] = jraw[0][s][ch + 1][q] = (int)lround(feat[s][ch][q]);
                count++;
                if (is_type(s, q, 'R') || is_type(s, q, 'C')) { sum += feat[s][ch][q]; sq += feat[s][ch][q] * feat[s][ch][q]; n++; }
            }
            if (ch > 3 || n == 0) continue;
            mean = sum / n;
            sd = sqrt(fmax(sq / n - mean * mean, 0));
            for (q = 0; q < nques(s); q++)
                if (!err[s][ch][q] && sd > 0) zscore[s][ch + 1][q] = (float)((feat[s][ch][q] - mean) / sd);
        }
    snprintf(msg, sizeof msg, "lodata: %d measurements for subject %s (stand-in features, not validated)", count, scsn);
    say(2, msg);
}

EXPORT void transform_jraw(int *jr, const int *nq, const int *flags, const int *chart)
{
    int s = *chart, ch, q, n;
    if (s < 0 || s >= NS) return;
    n = nq[s] < NQ ? nq[s] : NQ;
    for (ch = 0; ch < 6; ch++) {
        int *v = jr + ((size_t)s * 7 + ch + 1) * NQ, old[NQ];
        if (flags[ch] != 1) continue;
        memcpy(old, v, sizeof old);
        for (q = 0; q < n; q++) {
            int lo = q > 0 ? q - 1 : q, hi = q + 1 < n ? q + 1 : q, k, t = 0;
            for (k = lo; k <= hi; k++) t += old[k];
            v[q] = t / (hi - lo + 1);
        }
    }
}

static double control_mean(int s, int ch)
{
    double sum = 0; int q, n = 0;
    for (q = 0; q < nques(s); q++)
        if (is_type(s, q, 'C') && selected(s, q) && !err[s][ch][q]) { sum += feat[s][ch][q]; n++; }
    return n ? sum / n : 0;
}

/* R labels of selected charts in order of first appearance; returns their count */
static int collect_rq(void)
{
    int s, q, k, n = 0;
    memset(rqlabl, 0, sizeof rqlabl);
    for (s = 0; s < NS; s++)
        for (q = 0; q < nques(s); q++) {
            if (!is_type(s, q, 'R') || !selected(s, q)) continue;
            for (k = 0; k < n && memcmp(rqlabl[k], ccqlbl[s][q], 3); k++);
            if (k == n && n < 200) memcpy(rqlabl[n++], ccqlbl[s][q], 3);
        }
    return n;
}

EXPORT void rmagnit(void)
{
    int s, ch, q, k, j, n = collect_rq();
    float mean[200]; int order[200];
    memset(lscore, 0, sizeof lscore); memset(wscore, 0, sizeof wscore);
    memset(sortmn, 0, sizeof sortmn); memset(qlabel, 0, sizeof qlabel);
    for (s = 0; s < NS; s++)
        for (ch = 0; ch < 4; ch++) {
            double cm = control_mean(s, ch);
            if (cm <= 0) continue;
            for (q = 0; q < nques(s); q++)
                if ((is_type(s, q, 'R') || is_type(s, q, 'C')) && selected(s, q) && !err[s][ch][q]) {
                    wscore[s][ch + 1][q] = (float)(feat[s][ch][q] / cm);
                    lscore[s][ch < 2 ? 0 : ch + 1][q] = 1;
                }
        }
    for (k = 0; k < n; k++) {
        double sum = 0; int c = 0;
        for (s = 0; s < NS; s++)
            for (q = 0; q < nques(s); q++)
                if (!memcmp(rqlabl[k], ccqlbl[s][q], 3))
                    for (ch = 1; ch < 5; ch++) if (wscore[s][ch][q] > 0) { sum += wscore[s][ch][q]; c++; }
        mean[k] = c ? (float)(sum / c) : 0;
        order[k] = k;
    }
    for (k = 1; k < n; k++)
        for (j = k; j > 0 && mean[order[j]] > mean[order[j - 1]]; j--) { int t = order[j]; order[j] = order[j - 1]; order[j - 1] = t; }
    for (k = 0; k < n && k < NQ; k++) { sortmn[k] = mean[order[k]]; memcpy(qlabel[k], rqlabl[order[k]], 3); }
    say(2, "rmagnit: relative magnitudes = measurement / control mean (stand-in)");
}

EXPORT void ossscore(int *total, int *num)
{
    int s, ch, q, t = 0, n = 0;
    char msg[96];
    memset(nscore, 0, sizeof nscore); memset(mmatrix, 0, sizeof mmatrix); memset(ratio, 0, sizeof ratio);
    for (s = 1; s < NS; s++)
        for (ch = 0; ch < 6; ch++) {
            double cm = control_mean(s, ch);
            int m = 0, r = 0;
            for (q = 0; q < nques(s); q++) {
                int rq = is_type(s, q, 'R');
                double rt = cm > 0 ? feat[s][ch][q] / cm : 0;
                if (ch < 4 && (rq || is_type(s, q, 'C')) && err[s][ch][q] != -3) {
                    mmatrix[s - 1][ch][m++] = (int)lround(feat[s][ch][q]);
                    if (rq) ratio[s - 1][ch][r++] = (float)rt;
                }
                if (!rq || !selected(s, q) || err[s][ch][q] || cm <= 0) continue;
                nscore[s - 1][ch][q] = (rt >= 1.1 ? -1 : rt <= 1 / 1.1 ? 1 : 0) * (ch == 2 ? 2 : 1);
                t += nscore[s - 1][ch][q];
                n++;
            }
        }
    *total = t;
    *num = n;
    snprintf(msg, sizeof msg, "ossscore: total %d from %d scores (stand-in rule)", t, n);
    say(2, msg);
}

static void bayes(const float *lk)
{
    int j;
    for (j = 0; j < 6; j++) {
        double a = prior * lk[j * 2], b = (1 - prior) * lk[j * 2 + 1];
        ppt[j] = j < idxrq && a + b > 0 ? (float)(a / (a + b)) : 0;
    }
    {
        double a = prior * lk[12], b = (1 - prior) * lk[13];
        probt = a + b > 0 ? (float)(a / (a + b)) : prior;
    }
}

EXPORT void probabl(float *lk)
{
    static const int type_of[4] = {0, 0, 1, 2};
    int s, ch, q, j, t, nr = collect_rq();
    double cs[3] = {0}, rs[3][6] = {{0}}, l0 = 1, l1 = 1;
    int cn[3] = {0}, rn[3][6] = {{0}};
    idxrq = nr < 6 ? nr : 6;
    memset(zcmean, 0, sizeof zcmean); memset(zrmean, 0, sizeof zrmean); memset(zdiff, 0, sizeof zdiff);
    for (s = 0; s < NS; s++)
        for (ch = 0; ch < 4; ch++)
            for (q = 0; q < nques(s); q++) {
                if (!selected(s, q) || err[s][ch][q]) continue;
                t = type_of[ch];
                if (is_type(s, q, 'C')) { cs[t] += zscore[s][ch + 1][q]; cn[t]++; }
                for (j = 0; j < idxrq; j++)
                    if (is_type(s, q, 'R') && !memcmp(rqlabl[j], ccqlbl[s][q], 3)) { rs[t][j] += zscore[s][ch + 1][q]; rn[t][j]++; }
            }
    for (t = 0; t < 3; t++) {
        double m = 0;
        zcmean[t] = cn[t] ? (float)(cs[t] / cn[t]) : 0;
        for (j = 0; j < idxrq; j++) { zrmean[t][j] = rn[t][j] ? (float)(rs[t][j] / rn[t][j]) : 0; m += zrmean[t][j]; }
        zdiff[t] = idxrq ? (float)(zcmean[t] - m / idxrq) : 0;
    }
    for (j = 0; j < 6; j++) {
        double d = 0;
        if (j >= idxrq) { lk[j * 2] = lk[j * 2 + 1] = 0; continue; }
        for (t = 0; t < 3; t++) d += zcmean[t] - zrmean[t][j];
        lk[j * 2] = (float)exp(-(d - 1) * (d - 1) / 2);
        lk[j * 2 + 1] = (float)exp(-(d + 1) * (d + 1) / 2);
        l0 *= lk[j * 2];
        l1 *= lk[j * 2 + 1];
    }
    lk[12] = (float)l0;
    lk[13] = (float)l1;
    bayes(lk);
    say(2, "probabl: likelihoods from mean z-score differences (stand-in rule)");
}

EXPORT void recalc_probabl(const float *lk, const float *p)
{
    prior = *p;
    bayes(lk);
    say(2, "recalc_probabl: Bayes with the given table and prior (stand-in)");
}

EXPORT void rdchrt(const char *name, int *ierr)
{
    int nn = -1, c, n = 0;
    const char *p = strstr(name, ".C");
    if (p) sscanf(p + 2, "%2d", &nn);
    um_slot = nn >= 0 && nn < NS ? nn : -1;
    if (um_slot >= 0) for (c = 0; c < NC; c++) n += cindat[um_slot][c];
    *ierr = n > 0 ? 0 : 1;
    if (*ierr && g_note) {
        uint16_t m[64], t[16]; const char *a = "Chart not loaded for measurement", *b = "Measurement"; int i;
        for (i = 0; a[i]; i++) m[i] = (uint16_t)a[i];
        m[i] = 0;
        for (c = 0; b[c]; c++) t[c] = (uint16_t)b[c];
        t[c] = 0;
        g_note(1, m, t, (short)i, (short)c);
    }
}

EXPORT void dspusermeasure(const int *chan, const float *start, const float *end)
{
    static const char *labels[6] = {"TR", "AR", "SC", "BP", "PL", "AM"};
    int ch = *chan - 1, s = um_slot, i0 = (int)*start, i1 = (int)*end, i, peaks = 0, f, q;
    double lo, hi, len = 0, sum = 0, area = 0, tms;
    memset(drusermeas, 0, sizeof drusermeas);
    memset(dcusermeas, ' ', sizeof dcusermeas);
    drusermeas[0] = (float)*chan; drusermeas[1] = *start; drusermeas[2] = *end;
    if (s < 0 || ch < 0 || ch > 5) return;
    if (i1 > cindat[s][ch] - 1) i1 = cindat[s][ch] - 1;
    if (i0 < 0 || i1 <= i0) return;
    f = rate_of(s, ch);
    lo = hi = sample(s, ch, ch, i0);
    for (i = i0; i <= i1; i++) {
        double x = sample(s, ch, ch, i);
        sum += x;
        if (i > i0) len += fabs(x - sample(s, ch, ch, i - 1));
        if (i > i0 && i < i1 && x > sample(s, ch, ch, i - 1) && x >= sample(s, ch, ch, i + 1)) peaks++;
        if (x < lo) lo = x;
        if (x > hi) hi = x;
    }
    for (i = i0; i <= i1; i++) area += (sample(s, ch, ch, i) - lo) / f;
    drusermeas[3] = (float)(hi - lo);
    drusermeas[4] = (float)len;
    drusermeas[5] = (float)(sum / (i1 - i0 + 1));
    drusermeas[6] = (float)(peaks * 60.0 * f / (i1 - i0));
    drusermeas[7] = (float)area;
    snprintf((char *)dcusermeas[0], 12, "C%02d", s);
    memcpy(dcusermeas[1], labels[ch], 2);
    tms = i0 * 1000.0 / f;
    for (q = 0; q < nques(s) && ciqontm[s][q] <= tms; q++) memcpy(dcusermeas[2], ccqlbl[s][q], 3);
    for (i = 0; i < 3; i++) { char *z = memchr(dcusermeas[i], 0, 12); if (z) *z = ' '; }
    say(2, "dspusermeasure: span measured (stand-in)");
}
