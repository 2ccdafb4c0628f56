using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// Parses a string into an expression, as a list of operations in RPN order.
public static class ExpressionParser
{
   // Create a parsed expression from a string expression.
   public static List<Operation> ParseExpr(string expr)
   {
      // The reader is disposed after parsing. A null string throws from the StringReader
      // constructor, and any parse error returns null.
      using (StringReader sr = new StringReader(expr))
         return ParseExpr(sr);
   }

   public struct Operation
   {
      public Token value;
      /// <summary>
      /// Holds the argument count for function operations and 0 for everything else.
      /// </summary>
      public int extra;

      public Operation(Token value, int extra = 0)
      {
         this.value = value;
         this.extra = extra;
      }
   }

   public struct Token
   {
      public enum Mode
      {
         Unknown,
         String,
         Number,
         ParenBeg,
         ParenEnd,
         Operator,
         Func,
         EOF
      }

      public string value;
      public Mode mode;
      /// <summary>
      /// Set to 1 for a unary operator (see NextToken), otherwise 0.
      /// </summary>
      public int extra;

      public Token( string v, Mode m )
      {
         value = v;
         mode = m;
         extra = 0;
      }
   }

   /// <summary>
   /// A lower number binds tighter: unary 3, multiplicative 5, additive 6, relational 8, equality
   /// 9, &amp;&amp; 13, || 14, comma 17. Non-operators get 0, but the parse loop never pops those
   /// by precedence.
   /// </summary>
   public static int OpPrec(Token op)
   {
      // Unary operators
      string opValue = op.value;
      if (op.extra == 1)
      {
         if (opValue == "+" || opValue == "-" || opValue == "!")
            return 3;
      }

      if (opValue == "+" || opValue == "-")
         return 6;

      if (opValue == "*" || opValue == "/" || opValue == "%")
         return 5;

      if (opValue == "&&")
         return 13;

      if (opValue == "||")
         return 14;

      if (opValue == ",")
         return 17;

      if (opValue == "<" || opValue == "<=" || opValue == ">" || opValue == ">=")
         return 8;

      if (opValue == "==" || opValue == "!=")
         return 9;

      return 0;
   }

   /// <summary>
   /// Any of these characters ends a number or symbol token. Parens are peeked as ParenBeg/ParenEnd
   /// before operator handling.
   /// </summary>
   static readonly string Operators = "+-/*%()&|!,<>=";

   static HashSet<string> savedRealOps;

   static HashSet<string> RealOps
   {
      get
      {
         if (savedRealOps == null)
         {
            // These are the only operators accepted. A lone "&", "|" or "=" is rejected.
            savedRealOps = new HashSet<string>(new[]{"+","-","*","/","%",
               "!",",","&&","||","==","!=","<=","<",">", ">="});
         }
         return savedRealOps;
      }
   }

   static bool IsOperator(char c)
   {
      return Operators.IndexOf(c) != -1;
   }

   // Read until we find whitespace, error if we find anything other than digits, return a token
   static bool ReadNumber(StringReader input, out Token result)
   {
      StringBuilder builder = new StringBuilder();
      int curr;

      while ((curr = input.Peek()) != -1)
      {
         char c = (char)curr;

         // We've reached the end of the number
         if (char.IsWhiteSpace(c))
            break;

         if (IsOperator(c))
            break;

         // error if not digit
         if (!char.IsNumber(c))
         {
            result = new Token();
            return false;
         }
         input.Read();
         builder.Append(c);
      }

      result = new Token(builder.ToString(), Token.Mode.Number);
      return true;
   }

   // Read until we find whitespace, symbol or EOF, return token
   static bool ReadString(StringReader input, out Token result)
   {
      StringBuilder builder = new StringBuilder();
      int curr;

      while ((curr = input.Peek()) != -1)
      {
         char c = (char)curr;

         // We've reached the end of the string
         if (char.IsWhiteSpace(c))
            break;

         if (IsOperator(c))
            break;
         
         input.Read();
         builder.Append(c);
      }

      result = new Token(builder.ToString(), Token.Mode.String);
      return true;
   }

   static bool ReadOperator(StringReader input, out Token result)
   {
      char c = (char)input.Read();
      string buf = new string(c, 1);

      // If this is an operator and the next char is too (and not a paren) we check if we got a valid two-char operator,
      // and in that case we keep it.
      if (IsOperator((char)input.Peek()))
      {
         int i = input.Peek();
         // Merging only happens when the pair is in RealOps. "<=" becomes one token, while "<-"
         // stays "<" followed by a unary "-".
         if (i != '(' && i != ')')
         {
            string buf2 = buf + (char)i;
            if (RealOps.Contains(buf2))
            {
               input.Read();
               buf = buf2;
            }
         }
      }

      // Validate the operator
      if (!RealOps.Contains(buf))
      {
         // An unknown operator fails the whole parse.
         Debug.LogError("Unknown operator: "+buf);
         result = new Token();
         return false;
      }

      result = new Token(buf, Token.Mode.Operator);
      return true;
   }

   // Peek at the next token mode, skipping whitespace
   static bool PeekNextToken(StringReader input, out Token.Mode result)
   {
      // Leading whitespace is consumed, but the token itself is not.
      int curr = input.Peek();

      // Skip whitespace
      while (curr != -1 && char.IsWhiteSpace((char)curr))
      {
         input.Read();
         curr = input.Peek();
      }
      
      // Check for EOF
      if (curr == -1)
      {
         result = Token.Mode.EOF;
         return true;
      }

      char currc = (char)curr;
      if (char.IsNumber(currc))
      {
         result = Token.Mode.Number;
         return true;
      }
      // A symbol must start with a letter. After that, ReadString keeps anything but whitespace or
      // operator chars, e.g. "hp2".
      if (char.IsLetter(currc))
      {
         result = Token.Mode.String;
         return true;
      }
      if (currc == '(')
      {
         result = Token.Mode.ParenBeg;
         return true;
      }
      if (currc == ')')
      {
         result = Token.Mode.ParenEnd;
         return true;
      }
      if (IsOperator(currc))
      {
         result = Token.Mode.Operator;
         return true;
      }

      // Any other char, such as '_' or '.', fails the parse.
      result = Token.Mode.Unknown;
      return false;
   }

   // Skip whitespace and get next token, and return result, or error on unknown situation
   static bool NextToken(StringReader input, out Token result, Token.Mode previous = Token.Mode.Unknown)
   {
      Token.Mode type;

      // Peek at next, return false when error
      if (!PeekNextToken(input, out type))
      {
         result = new Token();
         return false;
      }

      // Handle the token types we didn't peek at.
      if (type == Token.Mode.EOF || type == Token.Mode.ParenBeg || type == Token.Mode.ParenEnd)
      {
         // Advance
         if (type != Token.Mode.EOF)
            input.Read();
         // Parens and EOF carry an empty value. Only their mode is used.
         result = new Token(string.Empty, type);
         return true;
      }

      // Read the actual token
      if (type == Token.Mode.Number)
         return ReadNumber(input, out result);

      if (type == Token.Mode.String)
      {
         if (ReadString(input, out result))
         {
            // Check if this is a function call or just a symbol
            Token.Mode next;
            // A symbol followed by '(' becomes a function call, even with whitespace between them.
            if (PeekNextToken(input, out next) && next == Token.Mode.ParenBeg)
               result.mode = Token.Mode.Func;
            return true;
         }
      }
      else if (type == Token.Mode.Operator)
      {
         if (ReadOperator(input, out result))
         {
            // An operator is binary only after a value or ')'. At the start, after another
            // operator or after '(' it is unary, so "-3" and "2*-3" parse.
            if (previous == Token.Mode.Number || previous == Token.Mode.String || previous == Token.Mode.ParenEnd)
               result.extra = 0;
            else
               result.extra = 1;
            return true;
         }
      }

      // Error, return false
      result = new Token();
      return false;
   }

   // Use Djikstra shunting expression to parse the input into an RPN list.
   // https://en.wikipedia.org/wiki/Shunting-yard_algorithm
   public static List<Operation> ParseExpr(StringReader input)
   {
      // Example: "a + b * 2" yields a b 2 * +, and "max(a, 3)" yields a 3 max with extra 2.
      // parenStack holds one argument count per open function call.
      Stack<Token> operators = new Stack<Token>();
      List<Operation> output = new List<Operation>();
      Stack<int> parenStack = new Stack<int>();

      Token.Mode prevToken = Token.Mode.Unknown;
      Token token;

      // Read until EOF or error
      while (NextToken(input, out token, prevToken) && token.mode != Token.Mode.EOF)
      {
         prevToken = token.mode;

         if (token.mode == Token.Mode.Number || token.mode == Token.Mode.String)
         {
            // Numbers and symbols get re-emitted right away
            output.Add(new Operation(token, 0));

            // An operand seen while the innermost call's count is 0 sets it to 1. Later arguments
            // are counted by commas.
            if (parenStack.Count > 0 && parenStack.Peek() == 0)
            {
               parenStack.Push(parenStack.Pop() + 1);
            }
         }
         else if (token.mode == Token.Mode.Func)
         {
            // Functions get pushed to the operator stack
            operators.Push(token);
            // The '(' after the name is pushed separately as ParenBeg, above this Func token.
            parenStack.Push(0);
         }
         else if (token.mode == Token.Mode.Operator)
         {
            // For function calls, the first paren is at least pushed as the 'func' token, but so is the
            // second, so we need to handle the mismatch.
            if (token.value == ",")
            {
               // A comma is only accepted once the call has a counted argument, and it adds one.
               // In f(a, b): a gives 1, the comma gives 2.
               if (parenStack.Count > 0 && parenStack.Peek() != 0)
               {
                  parenStack.Push(parenStack.Pop() + 1);
                  
                  // Pop to output or until we hit a ParenBeg token.
                  while (operators.Count > 0 && operators.Peek().mode != Token.Mode.ParenBeg)
                  {
                     output.Add(new Operation(operators.Pop(), 0));
                  }
                  if (operators.Count == 0)
                  {
                     Debug.LogError("Mismatch parenthesis");
                     return null;
                  }
                  // Leave the paren in the stack, it belongs to any parent func.
               }
               else
               {
                  Debug.LogError("Unexpected ,");
                  return null;
               }
            }
            else
            {
               // op1 = token, op2 = operators.Peek()
               int op1prec = OpPrec(token);

               // Binary operators are left-associative, so "a - b - c" gives a b - c -. Unary
               // operators stay stacked. Popping stops at any '(' or Func, since those are not
               // Operator tokens.
               while (operators.Count > 0)
               {
                  Token peek = operators.Peek();
                  int op2prec = OpPrec(peek);

                  // If op1 left assoc and op1 prec eq. op2 prec, or op1 prec lower tha op2 prec,
                  // they get output.
                  if (peek.mode == Token.Mode.Operator &&
                    ((token.extra == 0 && op1prec == op2prec) || op1prec > op2prec))
                  {
                     // Move from o1 to output
                     output.Add(new Operation(operators.Pop(), 0));
                  }
                  else
                  {
                     // Sub expression is evaluated
                     break;
                  }
               }
               operators.Push(token);
            }
         }
         else if (token.mode == Token.Mode.ParenBeg)
         {
            operators.Push(token);
         }
         else if (token.mode == Token.Mode.ParenEnd)
         {
            Token tmp = new Token();

            // Pop to output until we find matching paren
            while (operators.Count > 0 && (tmp = operators.Pop()).mode != Token.Mode.ParenBeg)
            {
               output.Add(new Operation(tmp, 0));
            }

            if (tmp.mode != Token.Mode.ParenBeg)
            {
               // Parens are mismatched
               Debug.LogError("Mismatched parenthesis 1");
               return null;
            }

            // If next is a func, put func on output and remove its parent count from the stack too.
            if (operators.Count > 0 && operators.Peek().mode == Token.Mode.Func)
            {
               int numArgs = parenStack.Pop();
               output.Add(new Operation(operators.Pop(), numArgs));
               if (parenStack.Count > 0 && parenStack.Peek() == 0)
                  parenStack.Push(parenStack.Pop() + 1);
            }
         }
      }

      // No more input, assume we're out of tokens.
      if (token.mode == Token.Mode.EOF)
      {
         while (operators.Count > 0)
         {
            Token tmp = operators.Pop();
            if (tmp.mode == Token.Mode.ParenBeg)
            {
               // Parens are mismatched
               Debug.LogError("Mismatch parenthesis 2");
               return null;
            }
            output.Add(new Operation(tmp, 0));
         }

         return output;
      }

      // We ended in an error.
      return null;
   }
}
