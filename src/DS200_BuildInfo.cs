/*
 * Turns a raw 53-value build-info message into a DS200_BuildInfo. It reads four fixed-width,
 * NUL-padded UTF-8 text fields and a one-byte commit count, then stores the result on device 1 in
 * the shared device dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class DS200_BuildInfo
{
    /// <summary>
    /// Fields sit back to back: 12+8+16+16 = 52 text bytes, so the commit count is at index 52 and
    /// the message is 53 long.
    /// </summary>
    private const int GIT_TAG_LEN = 12;
    private const int COMMIT_HASH_LEN = 8;
    private const int BUILD_DATE_LEN = 16;
    private const int BUILD_NAME_LEN = 16;
    private const int BUILD_INFO_BUFFER_LEN = 53;

    public string Gittag { get; }
    public string CommitHash { get; }
    public string BuildDateTime { get; }
    public string BuildName { get; }
    public string CommitsAhead { get; }

    public DS200_BuildInfo(string gittag, string commitHash, string buildDateTime, string buildName, string commitsAhead)
    {
        Gittag = gittag;
        CommitHash = commitHash;
        BuildDateTime = buildDateTime;
        BuildName = buildName;
        CommitsAhead = commitsAhead;
    }

    /// <summary>
    /// Returns a new array holding the first msg_length bytes of data; Buffer.BlockCopy throws if
    /// data is shorter.
    /// </summary>
    public static byte[] DS200_build_info_message(byte[] data, UInt16 msg_length)
    {
        int size = msg_length;
        byte[] trimmed = new byte[size];

        Buffer.BlockCopy(data, 0, trimmed, 0, size);

        return trimmed;
    }

    public static void Deserialize(List<int> data)
    {
        // Shorter input is rejected here, so all the fixed-offset reads below stay in range.
        if (data.Count < BUILD_INFO_BUFFER_LEN)
        {
            throw new ArgumentException("Data list is not long enough to deserialize DS200_BuildInfo");
        }

        // This is a hack to ensure the aray is trimed to int msg_length byte in length
        byte[] trimmed_data = DS200_build_info_message(data.Select(i => (byte)i).ToArray(), BUILD_INFO_BUFFER_LEN);

        // Convert.ToByte throws OverflowException for values outside 0–255. Text after the first
        // NUL is dropped, and a field with no NUL keeps its full width.
        string gittag = System.Text.Encoding.UTF8.GetString(data.GetRange(0, GIT_TAG_LEN).Select(Convert.ToByte).ToArray()).Split('\0')[0];
        string commitHash = System.Text.Encoding.UTF8.GetString(data.GetRange(GIT_TAG_LEN, COMMIT_HASH_LEN).Select(Convert.ToByte).ToArray()).Split('\0')[0];
        string buildDateTime = System.Text.Encoding.UTF8.GetString(data.GetRange(GIT_TAG_LEN + COMMIT_HASH_LEN, BUILD_DATE_LEN).Select(Convert.ToByte).ToArray()).Split('\0')[0];
        string buildName = System.Text.Encoding.UTF8.GetString(data.GetRange(GIT_TAG_LEN + COMMIT_HASH_LEN + BUILD_DATE_LEN, BUILD_NAME_LEN).Select(Convert.ToByte).ToArray()).Split('\0')[0];
        // The count is one byte, written out as a decimal number.
        string commitsAhead = data[52].ToString();
        // Replaces any build info stored earlier for device 1. The method returns nothing, so
        // callers read the result from there.
        BackEnd.DeviceDictionary.GetDevDict(1).ds200.buildInfo = new DS200_BuildInfo(gittag, commitHash, buildDateTime, buildName, commitsAhead);
    }
}
