namespace ElsaVio 
{
    using System;

    internal class ParseHelper 
    {
        public static string GetAmount(string originalAmount, string addToAmount, FLX_CURR_CODES currency) 
        {
            originalAmount = originalAmount.Replace(",", "");
            while (originalAmount.StartsWith("0") && originalAmount.Length > 0) 
            {
                originalAmount = originalAmount.Substring(1);
            }
            // Padding to three digits keeps one digit before the comma: "0,05" plus "7" becomes
            // "057", then "0,57". Currencies without decimals get no comma and no padding.
            originalAmount = (originalAmount + addToAmount).PadLeft(currency != FLX_CURR_CODES.JPY && currency != FLX_CURR_CODES.ISK ? 3 : 1, '0');
            if (currency != FLX_CURR_CODES.JPY && currency != FLX_CURR_CODES.ISK) 
            {
                originalAmount = originalAmount.Substring(0, originalAmount.Length - 2) + "," + originalAmount.Substring(originalAmount.Length - 2);
            }
            return originalAmount;
        }
    }
}
