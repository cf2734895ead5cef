/*
 * Estimates the physical screen diagonal in inches from the pixel size and the reported DPI, and
 * caches the result after the first read.
 */
using UnityEngine;

public class ScreenUtl
{
	private static float screenSizeInches = 0; 
	public static float ScreenSizeInches{
		get{
			if (screenSizeInches == 0) {
				screenSizeInches = CalcDiagonalScreenSize();
			}
			return screenSizeInches;
		}
	}

    public static float DPI {
        get {
            float dpi = Screen.dpi;

            if ( dpi < 25 || dpi > 1000 )
                // in case the os doesn't return good DPI, then we don't want to get crazy large size
                dpi = 150;

            return dpi;
            }
        }

	public static float CalcDiagonalScreenSize()
	{
        float w = Screen.width;
        float h = Screen.height;
        // For 1920 by 1080 pixels at 400 DPI, sqrt(1920² + 1080²) ≈ 2203 pixels, and 2203 / 400 ≈
        // 5.5 inches.
        return Mathf.Sqrt( w * w + h * h ) / DPI;
    }
}
