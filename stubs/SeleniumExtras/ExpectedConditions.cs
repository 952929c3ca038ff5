// Stand-in for DotNetSeleniumExtras.WaitHelpers (not served here): the four wait
// conditions that ScenarioController and PortalController hand to WebDriverWait.Until.
using System;
using OpenQA.Selenium;

namespace SeleniumExtras.WaitHelpers
{
    public static class ExpectedConditions
    {
        public static Func<IWebDriver, IWebElement> ElementIsVisible(By locator)
        {
            return driver => Find(driver, locator, e => e.Displayed);
        }

        public static Func<IWebDriver, IWebElement> ElementToBeClickable(By locator)
        {
            return driver => Find(driver, locator, e => e.Displayed && e.Enabled);
        }

        public static Func<IWebDriver, IWebElement> ElementExists(By locator)
        {
            return driver => Find(driver, locator, e => true);
        }

        public static Func<IWebDriver, bool> UrlContains(string fraction)
        {
            // The check here is case-sensitive, unlike the library, which lowercases both the URL
            // and the fraction before comparing.
            return driver => driver.Url.Contains(fraction);
        }

        // a missing or stale element is "not yet": Until polls again
        private static IWebElement Find(IWebDriver driver, By locator, Func<IWebElement, bool> condition)
        {
            try
            {
                IWebElement element = driver.FindElement(locator);
                return condition(element) ? element : null;
            }
            catch (NoSuchElementException)
            {
                return null;
            }
            catch (StaleElementReferenceException)
            {
                return null;
            }
        }
    }
}
