/*
 * Holds a 3D grid of noise in one flat array, filled by GenerateNoise, which must run before any
 * get or set; the wrapped getter tiles the grid so any integer coordinate maps to a cell.
 */
using UnityEngine;

public class CachedNoise3D : ScriptableObject {
    public float[] data;

    public int cellCountX = 20;
    public int cellCountY = 20;
    public int cellCountZ = 20;

    public float frequency = 0.05f;
    public float secondScale = 2.72f;

    public float GetData(int x, int y, int z) {
        // The index is x + y*X + z*X*Y, so x varies fastest; in a 20-cell cube, (1,2,3) gives
        // 1+40+1200=1241.
        return data[x + y * cellCountX + z * cellCountX * cellCountY];
    }

    public void SetData(int x, int y, int z, float d) {
        data[x + y * cellCountX + z * cellCountX * cellCountY] = d;
    }

    public float GetWrappedData(int x, int y, int z) {
        // Repeat also wraps negatives: with 20 cells, -1 becomes 19 and 21 becomes 1.
        int wx = (int)Mathf.Repeat(x, cellCountX);
        int wy = (int)Mathf.Repeat(y, cellCountY);
        int wz = (int)Mathf.Repeat(z, cellCountZ);
        return GetData(wx, wy, wz);
    }

    public void GenerateNoise() {
        data = new float[cellCountX * cellCountY * cellCountZ];
        for (int x = 0; x < cellCountX; ++x) {
            float xValue = x * frequency;
            float xValue2 = xValue * secondScale;
            for (int y = 0; y < cellCountY; ++y) {
                float yValue = y * frequency;
                float yValue2 = yValue * secondScale;

                for (int z = 0; z < cellCountZ; ++z) {
                    float zValue = z * frequency;
                    float zValue2 = zValue * secondScale;

                    // Each cell multiplies noise at the base coordinate by noise at that
                    // coordinate scaled by secondScale.
                    data[x + y * cellCountX + z * cellCountX * cellCountY] = SimplexNoise.Noise.Generate(xValue, yValue, zValue) * SimplexNoise.Noise.Generate(xValue2, yValue2, zValue2);
                }
            }
        }
    }
}
