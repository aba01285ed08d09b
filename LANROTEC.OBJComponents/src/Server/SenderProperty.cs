/*
 * Pairs an object with the name of one of its properties.
 */
namespace LANROTEC.OBJComponents.Server
{
    public class SenderProperty
    {
        public object sender;
        public string propertyName;

       
    }


    


}
