using UnityEngine;

namespace Assets
{
    /// <summary>
    /// The level's weather: one scene object per weather, of which only the chosen one is shown.
    /// </summary>
    public sealed class WeatherEffect : Singleton<WeatherEffect>
    {
        public enum weather
        {
            None,
            Snow,
            Rain
        }

        public GameObject _snow;
        public GameObject _rain;

        public void ChangeWeather(weather w)
        {
            _snow.SetActive(w == weather.Snow);
            _rain.SetActive(w == weather.Rain);
        }
    }
}
