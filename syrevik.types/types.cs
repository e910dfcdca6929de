/*
 * Plain data types nested in one outer class: serializable structs describing credit card issuers,
 * integer ranges, row counts and currency values, two enums, and an attribute for parameters only
 * that takes a type.
 */
namespace syrevik.types
{
    public class Types
    {
        
        [System.AttributeUsage(System.AttributeTargets.Parameter)]
        public class ListElementOfAttribute : System.Attribute
        {
           public ListElementOfAttribute(System.Type t) {}
        }

        public enum AccountType
        {
            Standard,
            Premium
        } 

        [System.Serializable]
        public struct CreditCardType
        {
          public string issuerName;
          /// <summary>
          /// A card type can hold several ranges, so one issuer may cover more than one block of
          /// numbers.
          /// </summary>
          public IntegerRange[] iinRanges;
          public System.UInt32 numberLength;
          public CreditCardValidationAlgorithm validationAlgo;
        }

        [System.Serializable]
        public struct IntegerRange
        {
          /// <summary>
          /// Nothing here checks that start does not exceed end, nor says whether end is inclusive.
          /// </summary>
          public int start, 
                     end;
        }   

        public enum CreditCardValidationAlgorithm
        {
            None,
            Luhn
        }

        [System.Serializable]
        public struct SetSize
        {
            public System.UInt32 rowCount;
        }
 
        [System.Serializable]
        public struct Currency
        {
          public string Name;
          public double ValueInEur;
        }

        [System.Serializable]
        public struct CurrencyRatioTable
        {
          public Currency[] currencies;
        }
    }
}
