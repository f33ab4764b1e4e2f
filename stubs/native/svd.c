/* Stands in for the native svd plugin: the least-squares solve a x = b handed on to LAPACK's dgelss (SVD based). */
#include <stdlib.h>

extern void dgelss_(const int *m, const int *n, const int *nrhs, double *a, const int *lda, double *b, const int *ldb,
	double *s, const double *rcond, int *rank, double *work, const int *lwork, int *info);

/* a: samples rows of dim floats (row major), b: samples floats, x: dim floats out. Returns the rank, or -1 on failure. */
int svd_solve(int dim, int samples, float *x, const float *a, const float *b) {
	if (dim <= 0 || samples < dim) return -1;
	int nrhs = 1, rank = 0, info = 0, lwork = -1;
	double rcond = -1.0, query = 0.0;
	double *ca = malloc(sizeof(double) * samples * dim), *cb = malloc(sizeof(double) * samples), *s = malloc(sizeof(double) * dim);
	if (!ca || !cb || !s) { free(ca); free(cb); free(s); return -1; }
	for (int r = 0; r < samples; ++r) {
		for (int c = 0; c < dim; ++c) ca[c * samples + r] = a[r * dim + c];	/* LAPACK is column major */
		cb[r] = b[r];
	}
	dgelss_(&samples, &dim, &nrhs, ca, &samples, cb, &samples, s, &rcond, &rank, &query, &lwork, &info);
	lwork = (int)query;
	double *work = info == 0 ? malloc(sizeof(double) * lwork) : NULL;
	if (work) dgelss_(&samples, &dim, &nrhs, ca, &samples, cb, &samples, s, &rcond, &rank, work, &lwork, &info);
	if (work && info == 0) for (int c = 0; c < dim; ++c) x[c] = (float)cb[c];
	int ok = work && info == 0;
	free(work); free(ca); free(cb); free(s);
	return ok ? rank : -1;
}
