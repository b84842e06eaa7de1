/*
 * Thin wrapper over Environment.SetEnvironmentVariable; the value is process-wide, so every server
 * thread shares it.
 */
using System;

namespace testwebsv
{
    public class SampleSetEnvironmentVariable
    {
        public static void SetEnvironmentVariableEx(string key, string value)
        {
            // CGIの子プロセスが受け継ぐよう、このプロセスの環境変数に設定する。
            Environment.SetEnvironmentVariable(key, value);
        }
    }
}
