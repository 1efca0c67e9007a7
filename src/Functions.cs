using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Shared helpers of the game: arena-plane geometry (the physics runs on the x/z plane), number
/// formats for the UI and a few platform calls.
/// </summary>
public static class Functions {

    public const string STORE_URL = "market://details?id=com.game.arena";

    /// <summary>
    /// Distance from point to the segment a-b.
    /// </summary>
    public static double DistanceTo(Vector3 point, Vector3 a, Vector3 b) {
        Vector3 ab = b - a;
        double lengthSq = (double)ab.x * ab.x + (double)ab.y * ab.y + (double)ab.z * ab.z;
        double t = 0;
        if(lengthSq > 0) {
            t = ((point.x - a.x) * ab.x + (point.y - a.y) * ab.y + (point.z - a.z) * ab.z) / lengthSq;
            t = Math.Max(0, Math.Min(1, t));
        }
        double dx = a.x + ab.x * t - point.x;
        double dy = a.y + ab.y * t - point.y;
        double dz = a.z + ab.z * t - point.z;
        return Math.Sqrt(dx * dx + dy * dy + dz * dz);
    }

    public static float Length(Vector2 v) {
        return Mathf.Sqrt(v.x * v.x + v.y * v.y);
    }

    /// <summary>
    /// A point of the arena plane back in world space (y = 0).
    /// </summary>
    public static Vector3 ToVector3(Vector2 v) {
        return new Vector3(v.x, 0f, v.y);
    }

    public static Vector2 ToVector2(this Vector3 v) {
        return new Vector2(v.x, v.z);
    }

    public static bool GetActive(this GameObject gameObject) {
        return gameObject.activeSelf;
    }

    /// <summary>
    /// A world point as an anchored position on a canvas whose anchors sit at its centre.
    /// </summary>
    public static Vector2 WorldToCanvas(Camera camera, RectTransform canvas, Vector3 worldPosition) {
        Vector3 viewport = camera.WorldToViewportPoint(worldPosition);
        return new Vector2((viewport.x - 0.5f) * canvas.rect.width, (viewport.y - 0.5f) * canvas.rect.height);
    }

    public static int AverageValue(List<int> values) {
        if(values.Count == 0) {
            return 0;
        }
        long sum = 0;
        foreach(int value in values) {
            sum += value;
        }
        return (int)(sum / values.Count);
    }

    /// <summary>
    /// Thousands separated by spaces: 12500 gives "12 500".
    /// </summary>
    public static string GetNumberFormat(int value) {
        NumberFormatInfo format = new NumberFormatInfo { NumberGroupSeparator = " " };
        return value.ToString("#,0", format);
    }

    public static string GetCurrencyFormat(int value) {
        return GetNumberFormat(value);
    }

    public static void UpdateGame() {
        Application.OpenURL(STORE_URL);
    }

    public static void RegisterForNotifications() {
        UnityEngine.iOS.NotificationServices.RegisterForNotifications(UnityEngine.iOS.NotificationType.Alert | UnityEngine.iOS.NotificationType.Badge | UnityEngine.iOS.NotificationType.Sound);
    }
}

/// <summary>
/// Editor helpers; outside the editor they do nothing.
/// </summary>
public static class EditorFunctions {

    public static void ClearConsole() {
        if(Application.isEditor) {
            Debug.ClearDeveloperConsole();
        }
    }
}
