/*
 * Fits a polynomial to sample points by least squares and evaluates it. The constructor builds the
 * normal equations from the x and y arrays and then solves them by Gauss elimination. It stores
 * the resulting coefficients in xx, lowest power first. GetValue then sums xx[i] times InputX to
 * the power i, so it depends on the constructor having run.
 */
using System;
using System.Linq;


class NonlinearLeastSquares
{
    /// <summary>
    /// Number of coefficients, so the fitted polynomial has degree n-1; for example, n=2 gives a
    /// straight line.
    /// </summary>
    int n;
    double[] x;
    double[] y;
    double[] xx;

    public double[] XX
    {
        get { return this.xx; }
    }

    // コンストラクタ
    public NonlinearLeastSquares(int n, double[] x, double[] y)
    {
        // nが1未満の場合はすべて1とする
        if (n < 1)
        {
            n = 1;
        }

        this.n = n;
        this.x = x;
        this.y = y;
        this.xx = new double[n];

        // n次の近似曲線を求める
        CalcEquation();
    }

    // n次の多項式を解く
    private void CalcEquation()
    {
        // Augmented n by (n+1) matrix: columns 0..n-1 hold the normal-equation matrix and column n
        // holds the right-hand side.
        double[,] a = new double[n, n + 1];

        // 初期化
        for (int i = 0; i < n; i++)
        {
            for (int j = 0; j < n + 1; j++)
            {
                a[i, j] = 0.0;
            }
        }

        // 配列aにべき乗の和を加える
        for (int i = 0; i < n; i++)
        {
            for (int j = 0; j < n; j++)
            {
                for (int k = 0; k < x.Count(); k++)
                {
                    // Entry (i,j) is the sum of x^(i+j). For points (0,1),(1,3) with n=2 this
                    // gives rows [2,1] and [1,1].
                    a[i, j] += Math.Pow(x[k], i + j);
                }
            }
        }

        // 配列aを更新する
        for (int i = 0; i < n; i++)
        {
            for (int j = 0; j < x.Count(); j++)
            {
                // Right-hand side is the sum of x^i*y; for the same points this is 4 and 3, so
                // 2c0+c1=4 and c0+c1=3.
                a[i, n] += Math.Pow(x[j], i) * y[j];
            }
        }

        // 行列演算を行い近似曲線の解を求める
        ComputeMatrix(ref a);
    }

    // ガウスジョルダン法 （行列演算により連立１次方程式を解く）
    private void ComputeMatrix(ref double[,] a)
    {
        double[] dArW1 = new double[n];
        double[,] d2ArW1 = new double[1, n + 1];

        // ピボット操作
        for (int i = 0; i < n; i++)
        {
            // For each column, swaps in the row from i..n-1 with the largest magnitude in that
            // column; every swap happens before any elimination starts.
            double d_max = 0.0;
            int maxCol = i;
            for (int k = i; k < n; k++)
            {
                if (Math.Abs(a[k, i]) > d_max)
                {
                    d_max = Math.Abs(a[k, i]);
                    maxCol = k;
                }
            }
            if (maxCol != i)
            {
                for (int j = 0; j < n + 1; j++)
                {
                    d2ArW1[0, j] = a[i, j];
                    a[i, j] = a[maxCol, j];
                    a[maxCol, j] = d2ArW1[0, j];
                }
            }
        }

        // 行列演算を行う
        for (int k = 0; k < n; k++)
        {
            double d = a[k, k];
            // The pivot is set to 1 directly, because its row is divided by d in the next loop.
            a[k, k] = 1.0;

            for (int j = k + 1; j < n + 1; j++)
            {
                a[k, j] /= d;
            }

            for (int i = k + 1; i < n; i++)
            {
                d = a[i, k];
                for (int j = k + 1; j < n + 1; j++)
                {
                    a[i, j] -= d * a[k, j];
                }
                a[i, k] = 0.0;
            }
        }

        // 逆代入を行う
        for (int k = n - 1; k >= 0; k--)
        {
            // Back substitution: in the example the reduced rows are [1,0.5|2] and [0,1|2], giving
            // c1=2 and c0=2-0.5*2=1, so y=1+2x.
            dArW1[k] = a[k, n];
            for (int j = n - 1; j > k; j--)
            {
                dArW1[k] -= a[k, j] * dArW1[j];
            }
        }

        // 近似曲線を求める係数を配列に格納する
        for (int i = 0; i < n; i++)
        {
            this.xx[i] = dArW1[i];
        }
    }

    // 近似曲線を求める
    public double GetValue(double InputX)
    {
        double dAns = 0.0;

        for (int i = 0; i < n; i++)
        {
            dAns += this.xx[i] * Math.Pow(InputX, i);
        }

        return dAns;
    }
}
