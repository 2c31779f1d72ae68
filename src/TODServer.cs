/*
 * Computes sun and moon angles, plus sunrise and sunset hours, on the server from TimeManager's
 * biased hour and the Latitude and Longitude fields. UpdateCelestials does all the work and stores
 * degrees in the properties, which stay 0 until it runs. GetSunRayDirection turns the stored sun
 * angles into a direction through TOD_Sky.OrbitalToLocal, and SunRaycastBiomeEntityEffect uses
 * that direction on the server.
 */
using UnityEngine;

// Copy of code from TOD_Time and TOD_Core
public class TODServer : Singleton<TODServer> {

    public float MoonZenith{
        get; private set;
    }
    public float MoonAltitude{
        get; private set;
    }
    public float MoonAzimuth{
        get; private set;
    }
    public float SunZenith{
        get; private set;
    }
    public float SunAltitude{
        get; private set;
    }
    public float SunAzimuth{
        get; private set;
    }

    public float SunsetTime { get; set; }
    public float SunriseTime { get; set; }

    public float Latitude;
    public float Longitude;

    public void UpdateCelestials() {
        float localSiderealTime;

        float sunZenithAngle;
        float sunAltitudeAngle;
        float sunAzimuthAngle;

        float moonZenithAngle;
        float moonAltitudeAngle;
        float moonAzimuthAngle;

        float LATITUDE_TO_RADIANS = (Mathf.PI / 180.0f);
        float lat = LATITUDE_TO_RADIANS * Latitude;
        float sinLat = Mathf.Sin(lat);
        float cosLat = Mathf.Cos(lat);
        // Longitude stays in degrees because it is only added to degree quantities below.
        float lon = Longitude;

        // Compute zenith angle of sun (90 degrees - altitude)
        float zenith = Mathf.PI * 0.5f;

        int year = 0;
        int month = 0;
        int day = 0;

        TimeManager time = Singleton<TimeManager>.Instance;
        // The biased time is what feeds both the day number and the sidereal angle.
        float hours = time.GetBiasedTime();

        // With year, month and day fixed at 0, the integer divisions drop out ((0 + 9) / 12 is 0),
        // so dayj is -730530 + hours / 24; at 12 hours that gives -730529.5. daym is the same day
        // at its midpoint and feeds the sunrise and sunset part.
        float dayj = 367 * (year) - 7 * (year + (month + 9) / 12) / 4 + 275 * month / 9 + day - 730530 + hours / 24.0f;
        float daym = 367 * (year) - 7 * (year + (month + 9) / 12) / 4 + 275 * month / 9 + day - 730530 + 0.5f;
        // Axial tilt in degrees; at a dayj near -730530 it comes to about 23.4393 + 0.260 = 23.70.
        float w = 23.4393f - 3.563E-7f * dayj;

        float W = w * (Mathf.PI / 180.0f);
        float sinW = Mathf.Sin(W);
        float cosW = Mathf.Cos(W);
        float M = 282.9404f + 4.70935E-5f * daym;

        float e = 0.016709f - 1.151E-9f * daym;
        float A = 356.047f + 0.98560023f * daym;

        float EE = A * (Mathf.PI / 180.0f);
        float sinE = Mathf.Sin(EE);
        float cosE = Mathf.Cos(EE);

        // One-step approximation of the eccentric anomaly from the mean angle in EE, followed by
        // the position in the orbit plane (xv, yv), its angle v and its radius rr.
        float eCosE = EE + e * sinE * (1 + e * cosE);
        float sinEeCosE = Mathf.Sin(eCosE);
        float cosEeCosE = Mathf.Cos(eCosE);

        float xv = cosEeCosE - e;
        float yv = Mathf.Sqrt(1 - e * e) * sinEeCosE;
        float v = Mathf.Rad2Deg * Mathf.Atan2(yv, xv);
        float rr = Mathf.Sqrt(xv * xv + yv * yv);

        // Modify to get long
        float vM = v + M;
        float vMd = vM * (Mathf.PI / 180.0f);
        float quZs = Mathf.Sin(vMd);
        float quZc = Mathf.Cos(vMd);

        float xuZ = rr * quZc;
        float yuZ = rr * quZs;

        // Rotates the ecliptic position by the tilt W into equatorial axes, from which b below is
        // the declination at midday.
        float x0 = xuZ;
        float y0 = yuZ * cosW;
        float Z0 = yuZ * sinW;

        float l = Mathf.Atan2(y0, x0);
        float lD = Mathf.Rad2Deg * l;

        float b = Mathf.Atan2(Z0, Mathf.Sqrt(x0 * x0 + y0 * y0));
        float sinB = Mathf.Sin(b);
        float cosB = Mathf.Cos(b);

        float meanLong = v + M;
        float meanLongitudeOfSun = meanLong + 180.0f;

        float hourAngle = lD - meanLongitudeOfSun - lon;

        float DECLINATION = -6.0f;
        float declinationR = Mathf.Deg2Rad * DECLINATION;
        float sinDeclination = Mathf.Sin(declinationR);

        // q is the cosine of the hour angle at which the sun stands 6 degrees below the horizon;
        // if |q| exceeds 1, Mathf.Acos returns NaN, and so do both times.
        float q = (sinDeclination - sinLat * sinB) / (cosLat * cosB);
        float Ahhas = Mathf.Acos(q);
        float AhhasH = Mathf.Rad2Deg * Ahhas;

        // Hour angles are divided by 15 degrees per hour. C# % keeps the sign, so 24 is added
        // before a second % 24: a value of -30 hours gives -30 % 24 = -6, and then 18.
        SunsetTime = (24.0f + ((hourAngle + AhhasH) / 15.0f) % 24.0f) % 24.0f;
        SunriseTime = (24.0f + ((hourAngle - AhhasH) / 15.0f) % 24.0f) % 24.0f;

        // Sun position at the current hour
        float M2 = 282.9404f + 4.70935E-5f * dayj;

        float e2 = 0.016709f - 1.151E-9f * dayj;
        float A2 = 356.047f + 0.98560023f * dayj;

        float meanAnomSunY = A2 * (Mathf.PI / 180.0f);
        float sinME = Mathf.Sin(meanAnomSunY);
        float cosME = Mathf.Cos(meanAnomSunY);

        float Ez = meanAnomSunY + e2 * sinME * (1 + e2 * cosME);
        float sinEz = Mathf.Sin(Ez);
        float cosEz = Mathf.Cos(Ez);

        float xv2 = cosEz - e2;
        float yv2 = Mathf.Sqrt(1 - e2 * e2) * sinEz;
        float v2 = Mathf.Rad2Deg * Mathf.Atan2(yv2, xv2);
        float r2 = Mathf.Sqrt(xv2 * xv2 + yv2 * yv2);

        // Modify to get long
        float n = v2 + M2;
        float nd = n * (Mathf.PI / 180.0f);
        float ns = Mathf.Sin(nd);
        float nc = Mathf.Cos(nd);

        float xe = r2 * nc;
        float ye = r2 * ns;

        float xn = xe;
        float yn = ye * cosW;
        float zn = ye * sinW;

        float rightAscension = Mathf.Atan2(yn, xn);
        float declination = Mathf.Atan2(zn, Mathf.Sqrt(xn * xn + yn * yn));
        float sinDec = Mathf.Sin(declination);
        float cosDec = Mathf.Cos(declination);

        float meanLong2 = v2 + M2;
        float meanLongitudeOfSun2 = meanLong2 + 180.0f;
        // The sidereal angle advances 15 degrees per hour of biased time, and lon shifts it to the
        // local meridian before it is converted to radians.
        float siderealDegrees = meanLongitudeOfSun2 + 15.0f * hours;

        localSiderealTime = Mathf.Deg2Rad * (siderealDegrees + lon);

        float localHourAngle = localSiderealTime - rightAscension;
        float sinHA = Mathf.Sin(localHourAngle);
        float cosHA = Mathf.Cos(localHourAngle);

        float hx = cosHA * cosDec;
        float hy = sinHA * cosDec;
        float hz = sinDec;

        // Rotates the hour-angle frame by latitude into horizon axes with horizZ pointing up, so
        // altitude is the angle above the horizon plane and azimuth is shifted by PI.
        float horizX = hx * sinLat - hz * cosLat;
        float horizY = hy;
        float horizZ = hx * cosLat + hz * sinLat;

        float azimuth = Mathf.Atan2(horizY, horizX) + Mathf.PI;
        float altitude = Mathf.Atan2(horizZ, Mathf.Sqrt(horizX * horizX + horizY * horizY));

        sunZenithAngle = zenith - altitude;
        sunAltitudeAngle = altitude;
        sunAzimuthAngle = azimuth;

        SunZenith = Mathf.Rad2Deg * sunZenithAngle;
        SunAltitude = Mathf.Rad2Deg * sunAltitudeAngle;
        SunAzimuth = Mathf.Rad2Deg * sunAzimuthAngle;

        // Moon sits opposite the sun
        moonZenithAngle = sunZenithAngle - Mathf.PI;
        // Altitude is offset by PI like the zenith above, with the azimuth unchanged; a sun
        // altitude of 30° gives a moon altitude of -150°.
        moonAltitudeAngle = sunAltitudeAngle - Mathf.PI;
        moonAzimuthAngle = sunAzimuthAngle;

        MoonZenith = Mathf.Rad2Deg * moonZenithAngle;
        MoonAltitude = Mathf.Rad2Deg * moonAltitudeAngle;
        MoonAzimuth = Mathf.Rad2Deg * moonAzimuthAngle;
    }

    // 1:1 from TOD_Sky.GetSunRayDirection
    public Vector3 GetSunRayDirection() {
        // The stored angles are in degrees, so they are converted back to radians before the call.
        return TOD_Sky.OrbitalToLocal(Mathf.Deg2Rad * SunZenith, Mathf.Deg2Rad * SunAzimuth);
    }


}
