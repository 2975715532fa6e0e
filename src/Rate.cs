/*
 * Pairs an amount with a time span; StallDetection uses it for minimum rates.
 */
using System.Security.Cryptography;
using UnityEngine;

public struct Rate
{
    public uint Amount;
    public uint Time;

    public Rate( uint a_amount, uint a_time )
    {
        Amount = a_amount;
        Time = a_time;
    }
}
