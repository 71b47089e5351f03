// Stand-in for the Yandex AppMetrica analytics SDK: events are written to the log, nothing is sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>Analytics reporter the game sends events to.</summary>
public interface IYandexAppMetrica
{
    void ReportEvent(string message, IDictionary<string, object> parameters);
}

/// <summary>
/// Global AppMetrica entry point. Each reported event becomes one log line: the event name
/// followed by key=value pairs. No state is kept.
/// </summary>
public class AppMetrica : IYandexAppMetrica
{
    private static readonly AppMetrica instance = new AppMetrica();

    private AppMetrica()
    {
    }

    public static IYandexAppMetrica Instance
    {
        get { return instance; }
    }

    public void ReportEvent(string message, IDictionary<string, object> parameters)
    {
        StringBuilder line = new StringBuilder("AppMetrica event ");
        line.Append(message);
        if (parameters != null)
        {
            foreach (KeyValuePair<string, object> pair in parameters)
            {
                line.Append(' ');
                line.Append(pair.Key);
                line.Append('=');
                line.Append(pair.Value == null ? "null" : Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
            }
        }
        UnityEngine.Debug.Log(line.ToString());
    }
}
