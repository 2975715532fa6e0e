/*
 * Holds stall-detection settings: a type, a download size, and minimum byte and progress rates
 * with defaults.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;

public class StallDetection
{
    public StallDetectionType Type;
    public Rate MinimumByteRate = new Rate( 30, 5 );
    public Rate MinimumProgressRate = new Rate( 1, 5 );
    public uint DownloadSize;
}
