// oomf.cpp
//
// Stand-in for AspenTech's OOMF (the equation-oriented modelling shell) as EquationCheck.PimsCheckout
// drives it: commands come on standard input, answers go to standard output. It reads the model file
// that the ATXnlpAdaptor stand-in wrote with SaveToFile (block "xlpadap", "model=FILE", FILE relative to
// the working directory) and answers "analyze dof", "analyze var" and "print summary" from it.
// "load lib" and "add block" are taken; any other command says it is not part of the stand-in;
// "quit" (or the end of the input) ends the program. It does not solve.
//
// Build: g++ -O2 -o oomf oomf.cpp      (shares the adaptor's model code; needs no IPOPT)

#define ATX_MODEL_ONLY
#include "../ATXnlpAdaptor/ATXnlpAdaptor.cpp"

#include <cctype>
#include <iomanip>
#include <iostream>

namespace
{
    struct Block
    {
        std::string name;
        std::string file;
        atx::Model model;
        bool loaded = false;
    };

    bool IsFixed(const atx::Variable* variable)
    {
        return variable->status == 3 || variable->lower == variable->upper;
    }

    std::string Bound(double value)
    {
        if (value <= -atx::InfinityTest)
        {
            return "-inf";
        }
        if (value >= atx::InfinityTest)
        {
            return "inf";
        }
        return atx::Short(value);
    }

    // number of rows (objective included) each variable appears in
    std::map<const atx::Variable*, int> RowCounts(const atx::Model& model)
    {
        std::map<const atx::Variable*, int> counts;
        for (size_t e = 0; e < model.equations.size(); e++)
        {
            std::set<const atx::Variable*> seen;
            const atx::Equation* equation = model.equations[e].get();
            for (size_t t = 0; t < equation->terms.size(); t++)
            {
                for (size_t k = 0; k < equation->terms[t]->variables.size(); k++)
                {
                    seen.insert(equation->terms[t]->variables[k]);
                }
            }
            for (std::set<const atx::Variable*>::const_iterator it = seen.begin(); it != seen.end(); ++it)
            {
                counts[*it]++;
            }
        }
        return counts;
    }

    void AddBlock(Block& block, const std::string& command)
    {
        // add block NAME as xlpadap("model=FILE")
        std::istringstream words(command);
        std::string add, keyword;
        words >> add >> keyword >> block.name;

        size_t start = command.find("model=");
        if (start == std::string::npos)
        {
            std::cout << "add block: no \"model=FILE\" given." << std::endl;
            return;
        }
        start += 6;
        size_t end = command.find_first_of("\")", start);
        block.file = atx::Trim(command.substr(start, end == std::string::npos ? std::string::npos : end - start));

        block.loaded = atx::Load(&block.model, block.file);
        if (!block.loaded)
        {
            std::cout << "Block " << block.name << ": cannot read model file " << block.file << "." << std::endl;
            return;
        }
        std::cout << "Block " << block.name << " (xlpadap): model " << block.file << " loaded, "
                  << block.model.variables.size() << " variables, " << block.model.equations.size() << " equations."
                  << std::endl;
    }

    void AnalyzeDof(const Block& block)
    {
        const atx::Model& model = block.model;
        int fixed = 0;
        for (size_t i = 0; i < model.variables.size(); i++)
        {
            if (IsFixed(model.variables[i].get()))
            {
                fixed++;
            }
        }

        int equalities = 0;
        int inequalities = 0;
        for (size_t e = 0; e < model.equations.size(); e++)
        {
            char sense = model.equations[e]->sense;
            if (sense == 'E')
            {
                equalities++;
            }
            else if (sense == 'L' || sense == 'G')
            {
                inequalities++;
            }
        }

        int free = (int)model.variables.size() - fixed;
        int dof = free - equalities;
        std::cout << "Degrees of freedom analysis, block " << block.name << std::endl;
        std::cout << "  Variables             " << std::setw(8) << model.variables.size() << std::endl;
        std::cout << "  Fixed variables       " << std::setw(8) << fixed << "   (fixed status or lower = upper)" << std::endl;
        std::cout << "  Free variables        " << std::setw(8) << free << std::endl;
        std::cout << "  Equality equations    " << std::setw(8) << equalities << std::endl;
        std::cout << "  Inequality equations  " << std::setw(8) << inequalities << std::endl;
        std::cout << "  Degrees of freedom    " << std::setw(8) << dof << "   (free variables - equality equations)" << std::endl;
        if (dof < 0)
        {
            std::cout << "  The block is over-specified." << std::endl;
        }
        else if (dof == 0)
        {
            std::cout << "  The block is square: nothing is left to optimise." << std::endl;
        }
    }

    void AnalyzeVar(const Block& block)
    {
        const atx::Model& model = block.model;
        std::map<const atx::Variable*, int> counts = RowCounts(model);
        std::cout << "Variable analysis, block " << block.name << std::endl;
        std::cout << "  " << std::left << std::setw(32) << "Name" << std::right << std::setw(14) << "Value"
                  << std::setw(14) << "Lower" << std::setw(14) << "Upper" << "  " << std::left << std::setw(10) << "State"
                  << std::right << std::setw(6) << "Rows" << std::endl;
        int unused = 0;
        for (size_t i = 0; i < model.variables.size(); i++)
        {
            const atx::Variable* variable = model.variables[i].get();
            std::string state = "free";
            if (IsFixed(variable))
            {
                state = "fixed";
            }
            else if (variable->value <= variable->lower)
            {
                state = "at lower";
            }
            else if (variable->value >= variable->upper)
            {
                state = "at upper";
            }

            int rows = counts.count(variable) == 0 ? 0 : counts[variable];
            if (rows == 0)
            {
                unused++;
            }
            std::cout << "  " << std::left << std::setw(32) << variable->name << std::right << std::setw(14)
                      << atx::Short(variable->value) << std::setw(14) << Bound(variable->lower) << std::setw(14)
                      << Bound(variable->upper) << "  " << std::left << std::setw(10) << state << std::right
                      << std::setw(6) << rows << std::endl;
        }
        if (unused > 0)
        {
            std::cout << "  " << unused << " variable(s) appear in no equation." << std::endl;
        }
    }

    void PrintSummary(const Block& block)
    {
        const atx::Model& model = block.model;
        int senses[4] = { 0, 0, 0, 0 };
        for (size_t e = 0; e < model.equations.size(); e++)
        {
            const atx::Equation* equation = model.equations[e].get();
            if (equation == model.objective)
            {
                continue;
            }
            senses[equation->sense == 'E' ? 0 : equation->sense == 'L' ? 1 : equation->sense == 'G' ? 2 : 3]++;
        }

        int types[4] = { 0, 0, 0, 0 };
        for (size_t t = 0; t < model.terms.size(); t++)
        {
            types[model.terms[t]->type]++;
        }

        std::cout << "Summary, block " << block.name << " (xlpadap, model " << block.file << ")" << std::endl;
        std::cout << "  Title                 " << model.title << std::endl;
        std::cout << "  Variables             " << std::setw(8) << model.variables.size() << std::endl;
        std::cout << "  Equations             " << std::setw(8) << model.equations.size() << std::endl;
        std::cout << "    =                   " << std::setw(8) << senses[0] << std::endl;
        std::cout << "    <=                  " << std::setw(8) << senses[1] << std::endl;
        std::cout << "    >=                  " << std::setw(8) << senses[2] << std::endl;
        std::cout << "    free rows           " << std::setw(8) << senses[3] << std::endl;
        std::cout << "  Objective             " << (model.objective == nullptr ? std::string("(none)") : model.objective->name) << std::endl;
        std::cout << "  Terms                 " << std::setw(8) << model.terms.size() << std::endl;
        std::cout << "    linear              " << std::setw(8) << types[atx::TermLinear] << std::endl;
        std::cout << "    XPROD               " << std::setw(8) << types[atx::TermProduct] << std::endl;
        std::cout << "    EXPX                " << std::setw(8) << types[atx::TermExp] << std::endl;
        std::cout << "    LNX                 " << std::setw(8) << types[atx::TermLog] << std::endl;
        for (size_t c = 0; c < model.collections.size(); c++)
        {
            const atx::Collection& collection = model.collections[c];
            std::cout << "  Collection " << collection.name << " (" << (collection.direction == 0 ? "inputs" : "outputs")
                      << "): " << collection.variables.size() << " variables" << std::endl;
        }
    }
}

int main()
{
    Block block;
    std::string line;
    std::cout << "OOMF stand-in (model checks on ATXnlpAdaptor model files)" << std::endl;
    while (std::getline(std::cin, line))
    {
        std::string command = atx::Trim(line);
        if (command.empty())
        {
            continue;
        }

        std::cout << "> " << command << std::endl;
        std::string lower = command;
        for (size_t i = 0; i < lower.size(); i++)
        {
            lower[i] = (char)std::tolower((unsigned char)lower[i]);
        }

        if (lower == "quit" || lower == "exit")
        {
            break;
        }
        else if (lower.compare(0, 9, "load lib ") == 0)
        {
            std::cout << "Library " << atx::Trim(command.substr(9)) << " loaded (built into the stand-in)." << std::endl;
        }
        else if (lower.compare(0, 10, "add block ") == 0)
        {
            AddBlock(block, command);
        }
        else if (lower == "analyze dof" || lower == "analyze var" || lower == "print summary")
        {
            if (!block.loaded)
            {
                std::cout << "No block with a model is loaded." << std::endl;
            }
            else if (lower == "analyze dof")
            {
                AnalyzeDof(block);
            }
            else if (lower == "analyze var")
            {
                AnalyzeVar(block);
            }
            else
            {
                PrintSummary(block);
            }
        }
        else
        {
            std::cout << "Command \"" << command << "\" is not part of the OOMF stand-in." << std::endl;
        }
    }
    return 0;
}
