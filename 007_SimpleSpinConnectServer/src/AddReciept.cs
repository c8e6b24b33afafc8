/*
 * Loads Receipts.xml from the given folder once, in the constructor, and reads the stored count
 * from the first ReceiptCount element. ReadRecipts turns each Receipt element into a row of three
 * strings: product names, prices built with the current culture's currency decimal separator, and
 * the sum of those prices.
 */
using System;
using System.Linq;
using System.Xml;
using System.Threading;
using System.Windows.Forms;

namespace SimpleSpinConnectServer
{
    class AddReciept
    {
        private string HomePath;
        private XmlDocument ReceiptXML;
        public int RecieptCount = 1;
        private System.Globalization.CultureInfo ci = Thread.CurrentThread.CurrentCulture;
        string dS;
        public AddReciept(string HomePathT)
        {
            HomePath = HomePathT;
            ReceiptXML = new XmlDocument();
            ReceiptXML.Load(System.IO.Path.Combine(HomePath, "Receipts.xml"));
            dS = ci.NumberFormat.CurrencyDecimalSeparator;
            countReciept();
        }
        private void countReciept()
        {
            XmlNodeList RecieptCountNode = ReceiptXML.GetElementsByTagName("ReceiptCount");
            RecieptCount = Convert.ToInt32(RecieptCountNode[0].InnerText);
        }
        public string[,] ReadRecipts()
        {
            XmlNodeList RecieptList = ReceiptXML.GetElementsByTagName("Receipt");
            string[,] ReceiptNodes = new string[RecieptList.Count, 3];
            int i = 0;

            foreach (XmlNode RecieptItem in RecieptList)
            {
                double TotalAmount = 0;
                string RecieptHead = "", ProductsString = "", Products = "";

                XmlNodeList ProductItems = RecieptItem.ChildNodes;
                foreach (XmlNode ProductItem in ProductItems)
                {
                    XmlNodeList Product = ProductItem.ChildNodes;
                    RecieptHead += Product[0].InnerText + "\r\n";
                    ProductsString = Product[1].InnerText;
                    // With separator ',', children "Milk", "12" and "50" add "Milk\r\n" to the
                    // names and "12,50\r\n" to the prices.
                    Products += Product[1].InnerText + dS + Product[2].InnerText + "\r\n";
                }
                ProductsString = Products;
                // Each pass parses one line and cuts after its '\r'. The leading '\n' that is left
                // counts as whitespace when parsed, and the loop ends on that remainder.
                // "12,50\r\n3,00\r\n" gives 15.5, stored as "15,5".
                while (ProductsString.Length > 2)
                {
                    TotalAmount += Convert.ToDouble(ProductsString.Substring(0, ProductsString.IndexOf("\r\n")));
                    ProductsString = ProductsString.Substring(ProductsString.IndexOf("\r\n") + 1, ProductsString.Length - ProductsString.IndexOf("\r\n") - 1);
                }
   
                ReceiptNodes[i,0] = RecieptHead;
                ReceiptNodes[i,1] = Products;
                ReceiptNodes[i,2] = TotalAmount.ToString();

                i++;
            }

            return ReceiptNodes;
        }
    }
}
