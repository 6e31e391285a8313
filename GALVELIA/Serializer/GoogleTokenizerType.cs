/*
 * A tokenizer preset that treats most punctuation as whitespace, counts ',' and '.' as digits, and
 * keeps c# and c++ whole.
 */
using System;
using System.Collections.Generic;

namespace GALVELIA.Serializer
{
  public class GoogleTokenizerType : TokenizerType
  {
    public GoogleTokenizerType(String text) : base(text)
    {
      Configuration.Configure(" /.,(){}[];:&!@#*_=\\<>?|^~\n\r\t", "-+%\"", "1234567890,.", new List<String>(){"c#", "c++"});
    }
  }
}
