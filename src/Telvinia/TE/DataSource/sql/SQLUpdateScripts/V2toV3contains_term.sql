-- Version 3: term search in the project texts
CREATE OR REPLACE FUNCTION contains_term(text, text) RETURNS boolean AS $$
  SELECT $1 ~* ('(^|\W)' || regexp_replace($2, '([^[:alnum:][:space:]])', '\\\1', 'g') || '($|\W)');
$$ LANGUAGE sql IMMUTABLE;
