/*
 * Stores only a protected static file name, visible to derived classes.
 */
namespace MyXMLSpace
{
    public class MyXmlNodeReader
    {
        static protected string document = "writedata.xml";
        


        public MyXmlNodeReader()
        {
        }
    }    
}
